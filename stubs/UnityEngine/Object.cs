// Stands in for the Unity engine: Object, the base of everything the engine owns (lifetime, Destroy, Instantiate).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags
	{
		None = 0,
		HideInHierarchy = 1,
		HideInInspector = 2,
		DontSaveInEditor = 4,
		NotEditable = 8,
		DontSaveInBuild = 16,
		DontUnloadUnusedAsset = 32,
		DontSave = 52,
		HideAndDontSave = 61,
	}

	public class Object
	{
		static int nextId_;
		readonly int id_ = System.Threading.Interlocked.Increment(ref nextId_);
		internal bool destroyed_;
		internal bool destroyQueued_;
		string name_ = "";

		public virtual string name { get { return name_; } set { name_ = value ?? ""; } }
		public HideFlags hideFlags { get; set; }

		public int GetInstanceID() { return id_; }

		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return id_; }
		public override bool Equals(object other) { return other is Object o ? this == o : (other == null && destroyed_); }

		static bool IsNull(Object o) { return (object)o == null || o.destroyed_; }

		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			bool an = IsNull(a), bn = IsNull(b);
			if (an || bn) return an && bn;
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		/// <summary>Destroys the object at the end of the current frame (or after t seconds).</summary>
		public static void Destroy(Object obj, float t = 0f)
		{
			if (IsNull(obj)) return;
			FrameDriver.QueueDestroy(obj, t);
		}

		public static void DestroyImmediate(Object obj)
		{
			if (IsNull(obj)) return;
			FrameDriver.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject ?? (target as Component)?.gameObject;
			if (go == null) return;
			// On a child this moves its whole root to the kept scene; Unity only warns that it
			// works for root objects.
			go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyScene);
		}

		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original, null, false); }
		public static T Instantiate<T>(T original, Transform parent) where T : Object { return (T)Instantiate((Object)original, parent, false); }

		static Object Instantiate(Object original, Transform parent, bool worldPositionStays)
		{
			if (IsNull(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			GameObject go = original as GameObject;
			Component comp = original as Component;
			if (go == null && comp == null)
			{
				Object copy = original.CloneObject();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			GameObject source = go ?? comp.gameObject;
			var map = new Dictionary<Object, Object>();
			GameObject clone = source.CloneHierarchy(map);
			foreach (var pair in map)
				if (pair.Key is Component) GameObject.CopySerialized(pair.Key, pair.Value, map, 0);
			clone.name = source.name + "(Clone)";
			if (parent != null) clone.transform.SetParent(parent, worldPositionStays);
			clone.RefreshHierarchy();
			return go != null ? clone : map[comp];
		}

		/// <summary>A shallow copy with a fresh identity; engine objects with their own state override it.</summary>
		internal virtual Object CloneObject()
		{
			Object copy = (Object)MemberwiseClone();
			typeof(Object).GetField("id_", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(copy, System.Threading.Interlocked.Increment(ref nextId_));
			copy.destroyed_ = false;
			copy.destroyQueued_ = false;
			return copy;
		}

		/// <summary>Called by the frame driver when the object is destroyed.</summary>
		internal virtual void DestroyInternal() { destroyed_ = true; }
	}
}
