// Stands in for the Unity engine: GameObject, Component, Behaviour (components, activation, hierarchy copy).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public sealed class GameObject : Object
	{
		/// <summary>Every live GameObject, in creation order.</summary>
		internal static readonly List<GameObject> All = new List<GameObject>();

		internal readonly List<Component> components_ = new List<Component>();
		bool activeSelf_ = true;
		internal Scene scene_;

		public GameObject() : this("") { }
		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			scene_ = SceneManager.SceneForNewObjects;
			All.Add(this);
			AttachComponent(new Transform());
			foreach (Type t in components) AddComponent(t);
		}

		// a clone made by Instantiate: components are copied, not created
		GameObject(GameObject source)
		{
			name = source.name;
			activeSelf_ = source.activeSelf_;
			hideFlags = source.hideFlags;
			layer = source.layer;
			scene_ = SceneManager.SceneForNewObjects;
			All.Add(this);
		}

		public Transform transform { get { return (Transform)components_[0]; } }
		public GameObject gameObject { get { return this; } }
		public int layer { get; set; }
		public Scene scene { get { return scene_; } }
		public bool activeSelf { get { return activeSelf_; } }
		public bool activeInHierarchy
		{
			get
			{
				if (destroyed_) return false;
				for (Transform t = transform; t != null; t = t.parentInternal)
					if (!t.gameObject.activeSelf_) return false;
				return true;
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelf_ == value) return;
			activeSelf_ = value;
			RefreshHierarchy();
		}

		/// <summary>Runs Awake/OnEnable/OnDisable for every behaviour below this object as its activity says.</summary>
		internal void RefreshHierarchy()
		{
			foreach (Component c in components_.ToArray())
				(c as MonoBehaviour)?.RefreshState();
			foreach (Transform child in transform.children_.ToArray())
				child.gameObject.RefreshHierarchy();
		}

		internal void AttachComponent(Component c)
		{
			c.gameObject_ = this;
			c.name = name;
			components_.Add(c);
		}

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component AddComponent(Type componentType)
		{
			AddRequired(componentType);
			Component c;
			if (componentType == typeof(RectTransform) || componentType == typeof(Transform))
				return GetComponent(componentType) ?? ReplaceTransform();
			// [DisallowMultipleComponent] is not checked here; Unity refuses a second such
			// component on the object.
			c = (Component)Activator.CreateInstance(componentType, true);
			AttachComponent(c);
			(c as MonoBehaviour)?.RefreshState();
			return c;
		}

		void AddRequired(Type componentType)
		{
			foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
				if (GetComponent(rc.m_Type0) == null) AddComponent(rc.m_Type0);
		}

		// a UI object: its Transform becomes a RectTransform with the same place in the hierarchy
		Component ReplaceTransform()
		{
			Transform old = transform;
			var rt = new RectTransform();
			rt.gameObject_ = this;
			rt.name = name;
			rt.CopyFrom(old);
			components_[0] = rt;
			old.destroyed_ = true;
			return rt;
		}

		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in components_)
				if (type.IsInstanceOfType(c) && !c.destroyed_) return c;
			return null;
		}

		public T GetComponentInChildren<T>(bool includeInactive = false) { return (T)(object)GetComponentInChildren(typeof(T), includeInactive); }

		public Component GetComponentInChildren(Type type, bool includeInactive = false)
		{
			if (!includeInactive && !activeInHierarchy) return null;
			Component c = GetComponent(type);
			if (c != null) return c;
			foreach (Transform child in transform.children_)
			{
				c = child.gameObject.GetComponentInChildren(type, includeInactive);
				if (c != null) return c;
			}
			return null;
		}

		public void GetComponentsInChildren<T>(bool includeInactive, List<T> result)
		{
			if (!includeInactive && !activeInHierarchy) return;
			foreach (Component c in components_)
				if (c is T t && !c.destroyed_) result.Add(t);
			foreach (Transform child in transform.children_)
				child.gameObject.GetComponentsInChildren(includeInactive, result);
		}

		/// <summary>Finds an active GameObject by name, or by a path of names separated by '/'.</summary>
		public static GameObject Find(string name)
		{
			foreach (GameObject go in All.ToArray())
			{
				if (go.destroyed_ || !go.activeInHierarchy) continue;
				if (!name.Contains("/"))
				{
					if (go.name == name) return go;
				}
				else if (go.transform.parent == null)
				{
					string[] parts = name.TrimStart('/').Split(new[] { '/' }, 2);
					if (go.name != parts[0]) continue;
					if (parts.Length == 1) return go;
					Transform t = go.transform.Find(parts[1]);
					if (t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
			}
			return null;
		}

		internal void MoveToScene(Scene scene)
		{
			scene_ = scene;
			foreach (Transform child in transform.children_) child.gameObject.MoveToScene(scene);
		}

		// ---- destruction ----

		internal override void DestroyInternal()
		{
			if (destroyed_) return;
			foreach (Transform child in transform.children_.ToArray()) child.gameObject.DestroyInternal();
			for (int i = components_.Count - 1; i >= 0; --i)
				if (components_[i] is MonoBehaviour mb) mb.DestroyBehaviour();
			destroyed_ = true;
			foreach (Component c in components_) c.destroyed_ = true;
			Transform parent = transform.parentInternal;
			if (parent != null) parent.children_.Remove(transform);
			All.Remove(this);
		}

		// ---- Instantiate ----

		// the copy of the hierarchy with new, empty components; CopySerialized fills them once all exist
		internal GameObject CloneHierarchy(Dictionary<Object, Object> map)
		{
			var clone = new GameObject(this);
			map[this] = clone;
			foreach (Component c in components_)
			{
				var cc = (Component)Activator.CreateInstance(c.GetType(), true);
				cc.gameObject_ = clone;
				clone.components_.Add(cc);
				map[c] = cc;
			}
			foreach (Transform child in transform.children_)
			{
				GameObject childClone = child.gameObject.CloneHierarchy(map);
				childClone.transform.parentInternal = clone.transform;
				clone.transform.children_.Add(childClone.transform);
			}
			return clone;
		}

		/// <summary>
		/// Copies what the engine serializes: every field of the engine's own classes but those marked
		/// [NonSerialized], and of the project's classes the public and [SerializeField] fields. References
		/// into the copied hierarchy point at the copies; [Serializable] classes, arrays and lists are copied.
		/// </summary>
		internal static void CopySerialized(object source, object target, Dictionary<Object, Object> map, int depth)
		{
			for (Type t = source.GetType(); t != null && t != typeof(Object) && t != typeof(object); t = t.BaseType)
			{
				bool engine = t.Assembly == typeof(Object).Assembly;
				foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (f.IsDefined(typeof(NonSerializedAttribute), false)) continue;
					if (!engine && (f.IsInitOnly || (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false)) || !Serialized(f.FieldType))) continue;
					f.SetValue(target, CopyValue(f.GetValue(source), map, depth));
				}
			}
		}

		static bool Serialized(Type t)
		{
			if (t.IsArray) t = t.GetElementType();
			else if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)) t = t.GetGenericArguments()[0];
			if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t) || typeof(Events.UnityEventBase).IsAssignableFrom(t)) return true;
			if (typeof(Delegate).IsAssignableFrom(t) || t.IsInterface || t.IsAbstract || t.IsGenericType) return false;
			return t.IsDefined(typeof(SerializableAttribute), false) || t.Assembly == typeof(Object).Assembly;
		}

		static object CopyValue(object v, Dictionary<Object, Object> map, int depth)
		{
			switch (v)
			{
				// A null field stays null in the copy; for a [Serializable] class Unity's
				// serializer keeps no null and gives a fresh instance instead.
				case null: return null;
				case Object o: return map.TryGetValue(o, out Object mapped) ? mapped : o;
				case Events.UnityEventBase ev: return ev.CloneForInstantiate();
				case string _: return v;
				case Array a:
				{
					var copy = (Array)a.Clone();
					if (!a.GetType().GetElementType().IsPrimitive)
						for (int i = 0; i < copy.Length; ++i) copy.SetValue(CopyValue(copy.GetValue(i), map, depth), i);
					return copy;
				}
				case IList list when v.GetType().IsGenericType && v.GetType().GetGenericTypeDefinition() == typeof(List<>):
				{
					var copy = (IList)Activator.CreateInstance(v.GetType());
					foreach (object e in list) copy.Add(CopyValue(e, map, depth));
					return copy;
				}
			}
			Type t = v.GetType();
			if (t.IsValueType || t.Assembly == typeof(Object).Assembly || !t.IsDefined(typeof(SerializableAttribute), false) || depth >= 10) return v;
			object c = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
				? Activator.CreateInstance(t, true) : System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(t);
			CopySerialized(v, c, map, depth + 1);
			return c;
		}
	}

	public class Component : Object
	{
		[NonSerialized] internal GameObject gameObject_;

		public GameObject gameObject { get { return gameObject_; } }
		public Transform transform { get { return gameObject_?.transform; } }

		public override string name
		{
			get { return gameObject_ != null ? gameObject_.name : base.name; }
			set { if (gameObject_ != null) gameObject_.name = value; else base.name = value; }
		}

		public T GetComponent<T>() { return gameObject_.GetComponent<T>(); }
		public T GetComponentInChildren<T>(bool includeInactive = false) { return gameObject_.GetComponentInChildren<T>(includeInactive); }
		/// <summary>
		/// Adds to whatever the list already holds; Unity's list overload clears it first, so a
		/// reused list here keeps its old entries.
		/// </summary>
		public void GetComponentsInChildren<T>(List<T> result) { gameObject_.GetComponentsInChildren(false, result); }

		internal override void DestroyInternal()
		{
			if (destroyed_) return;
			if (this is Transform) { Debug.LogError("Destroying the Transform component is not permitted."); return; }
			(this as MonoBehaviour)?.DestroyBehaviour();
			destroyed_ = true;
			gameObject_?.components_.Remove(this);
		}
	}

	public class Behaviour : Component
	{
		bool enabled_ = true;

		public bool enabled
		{
			get { return enabled_; }
			set
			{
				if (enabled_ == value) return;
				enabled_ = value;
				(this as MonoBehaviour)?.RefreshState();
			}
		}

		public bool isActiveAndEnabled { get { return enabled_ && gameObject_ != null && gameObject_.activeInHierarchy; } }
	}
}
