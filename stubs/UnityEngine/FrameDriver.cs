// Stands in for the Unity engine: the player loop. The host calls FrameDriver.Step() once a frame.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	/// <summary>
	/// Runs one frame of the engine per Step(): pending scene loads, Start, Update, Invoke, coroutines,
	/// LateUpdate, end-of-frame coroutines, then the objects destroyed during the frame.
	/// </summary>
	public static class FrameDriver
	{
		/// <summary>Seconds a frame lasts (Time.deltaTime).</summary>
		public static float DeltaTime = 1f / 60f;

		internal class PendingInvoke
		{
			public string method;
			public float due;
			public float repeat;
		}

		static readonly List<MonoBehaviour> behaviours_ = new List<MonoBehaviour>();
		static readonly List<Coroutine> coroutines_ = new List<Coroutine>();
		static readonly List<Object> destroyQueue_ = new List<Object>();
		static readonly List<KeyValuePair<float, Object>> timedDestroy_ = new List<KeyValuePair<float, Object>>();
		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> methods_ = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		/// <summary>Runs one frame.</summary>
		public static void Step()
		{
			if (Time.frameCount > 0) Time.time += DeltaTime;
			Time.frameCount++;
			// Every frame lasts DeltaTime here; in Unity deltaTime is the measured length of the
			// last frame.
			Time.deltaTime = DeltaTime;

			SceneManagement.SceneManager.ProcessPending();

			foreach (MonoBehaviour mb in Live())
				if (mb.enabledState_ && !mb.started_ && !mb.destroyed_)
				{
					mb.started_ = true;
					object r = Call(mb, "Start");
					if (r is System.Collections.IEnumerator e && !mb.destroyed_) mb.StartCoroutine(e);
				}

			foreach (MonoBehaviour mb in Live())
				if (mb.enabledState_ && mb.started_ && !mb.destroyed_) Call(mb, "Update");

			RunInvokes();

			foreach (Coroutine co in coroutines_.ToArray())
				if (co.Ready() && !co.owner_.destroyed_) co.Advance();

			foreach (MonoBehaviour mb in Live())
				if (mb.enabledState_ && mb.started_ && !mb.destroyed_) Call(mb, "LateUpdate");

			foreach (Coroutine co in coroutines_.ToArray())
				if (!co.done_ && co.WaitsForEndOfFrame && !co.owner_.destroyed_) co.Advance();
			coroutines_.RemoveAll(c => c.done_);

			// Objects go only after the end-of-frame coroutines have run; Unity destroys them
			// before rendering, so its end-of-frame coroutines no longer see them.
			for (int i = timedDestroy_.Count - 1; i >= 0; --i)
				if (timedDestroy_[i].Key <= Time.time) { destroyQueue_.Add(timedDestroy_[i].Value); timedDestroy_.RemoveAt(i); }
			while (destroyQueue_.Count > 0)
			{
				Object[] batch = destroyQueue_.ToArray();
				destroyQueue_.Clear();
				foreach (Object o in batch) DestroyNow(o);
			}
			behaviours_.RemoveAll(b => b.destroyed_);
		}

		/// <summary>Destroys every object, forgets every scene, sets the clock back to zero and clears the input a test set (for tests).</summary>
		public static void Reset()
		{
			foreach (GameObject go in GameObject.All.ToArray())
				if (go.transform.parent == null) DestroyNow(go);
			behaviours_.Clear();
			coroutines_.Clear();
			destroyQueue_.Clear();
			timedDestroy_.Clear();
			SceneManagement.SceneManager.ResetScenes();
			Time.time = 0f;
			Time.frameCount = 0;
			Time.deltaTime = DeltaTime;
			Application.QuitRequested = false;
			Input.touches = new Touch[0];
			Input.touchSupported = false;
			Input.mousePosition = Vector3.zero;
			Input.mouseScrollDelta = Vector2.zero;
		}

		static MonoBehaviour[] Live() { return behaviours_.ToArray(); }

		internal static void Register(MonoBehaviour mb)
		{
			if (!behaviours_.Contains(mb)) behaviours_.Add(mb);
		}

		internal static void AddCoroutine(Coroutine co) { coroutines_.Add(co); }

		static void RunInvokes()
		{
			foreach (MonoBehaviour mb in Live())
			{
				if (mb.destroyed_) continue;
				foreach (PendingInvoke inv in mb.invokes_.ToArray())
				{
					if (inv.due > Time.time || !mb.invokes_.Contains(inv)) continue;
					if (inv.repeat > 0f) inv.due += inv.repeat; else mb.invokes_.Remove(inv);
					Call(mb, inv.method);
					if (mb.destroyed_) break;
				}
			}
		}

		/// <summary>Calls a parameterless method of the behaviour by name (any access), logging what it throws.</summary>
		internal static object Call(MonoBehaviour mb, string method)
		{
			MethodInfo m = Find(mb.GetType(), method);
			if (m == null) return null;
			try { return m.Invoke(mb, null); }
			catch (TargetInvocationException ex) { Debug.LogException(ex.InnerException ?? ex, mb); }
			catch (Exception ex) { Debug.LogException(ex, mb); }
			return null;
		}

		static MethodInfo Find(Type type, string method)
		{
			Dictionary<string, MethodInfo> byName;
			lock (methods_)
			{
				if (!methods_.TryGetValue(type, out byName)) methods_[type] = byName = new Dictionary<string, MethodInfo>();
				if (byName.TryGetValue(method, out MethodInfo known)) return known;
			}
			MethodInfo found = null;
			for (Type t = type; t != null && found == null; t = t.BaseType)
				found = t.GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
			lock (methods_) byName[method] = found;
			return found;
		}

		internal static void QueueDestroy(Object obj, float t)
		{
			if (t > 0f) { timedDestroy_.Add(new KeyValuePair<float, Object>(Time.time + t, obj)); return; }
			if (obj.destroyQueued_) return;
			obj.destroyQueued_ = true;
			destroyQueue_.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj.destroyed_) return;
			obj.DestroyInternal();
		}
	}

	public static class Time
	{
		public static float deltaTime { get; internal set; } = FrameDriver.DeltaTime;
		public static float time { get; internal set; }
		public static int frameCount { get; internal set; }
	}
}
