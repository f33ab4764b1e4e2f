// Stands in for the Unity engine: MonoBehaviour (life messages, coroutines, Invoke) and the yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		[NonSerialized] internal bool awoken_;
		[NonSerialized] internal bool started_;
		[NonSerialized] internal bool enabledState_;   // OnEnable has run and OnDisable not since
		[NonSerialized] internal bool registered_;
		[NonSerialized] internal readonly List<Coroutine> coroutines_ = new List<Coroutine>();
		[NonSerialized] internal readonly List<FrameDriver.PendingInvoke> invokes_ = new List<FrameDriver.PendingInvoke>();

		/// <summary>Runs Awake once the object is active, then OnEnable/OnDisable as enabled and activity change.</summary>
		internal void RefreshState()
		{
			if (destroyed_ || gameObject_ == null) return;
			bool active = gameObject_.activeInHierarchy;
			if (active && !awoken_)
			{
				awoken_ = true;
				if (!registered_) { registered_ = true; FrameDriver.Register(this); }
				FrameDriver.Call(this, "Awake");
				if (destroyed_) return;
				active = gameObject_.activeInHierarchy;
			}
			bool want = active && enabled && awoken_;
			if (want && !enabledState_)
			{
				enabledState_ = true;
				FrameDriver.Call(this, "OnEnable");
			}
			else if (!want && enabledState_)
			{
				enabledState_ = false;
				FrameDriver.Call(this, "OnDisable");
				if (!active) StopAllCoroutines();
			}
		}

		internal void DestroyBehaviour()
		{
			if (destroyed_) return;
			if (enabledState_) { enabledState_ = false; FrameDriver.Call(this, "OnDisable"); }
			StopAllCoroutines();
			invokes_.Clear();
			if (awoken_) FrameDriver.Call(this, "OnDestroy");
			destroyed_ = true;
		}

		/// <summary>Logs a message, as Debug.Log does.</summary>
		public static void print(object message) { Debug.Log(message); }

		// ---- coroutines ----

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (!gameObject_.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return null;
			}
			var co = new Coroutine(this, routine);
			coroutines_.Add(co);
			FrameDriver.AddCoroutine(co);
			co.Advance();
			return co;
		}

		public void StopCoroutine(Coroutine routine)
		{
			if (routine == null) return;
			routine.Stop();
			coroutines_.Remove(routine);
		}

		public void StopAllCoroutines()
		{
			foreach (Coroutine co in coroutines_.ToArray()) co.Stop();
			coroutines_.Clear();
		}

		// ---- Invoke ----

		public void Invoke(string methodName, float time) { InvokeRepeating(methodName, time, 0f); }

		public void InvokeRepeating(string methodName, float time, float repeatRate)
		{
			invokes_.Add(new FrameDriver.PendingInvoke { method = methodName, due = Time.time + Math.Max(0f, time), repeat = repeatRate });
			FrameDriver.Register(this);
		}

		public void CancelInvoke() { invokes_.Clear(); }
		public void CancelInvoke(string methodName) { invokes_.RemoveAll(i => i.method == methodName); }
	}

	public class YieldInstruction { }

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds_;
		public WaitForSeconds(float seconds) { seconds_ = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	/// <summary>A running coroutine: a stack of enumerators (nested ones on top) and what the top one waits for.</summary>
	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner_;
		internal readonly IEnumerator routine_;
		readonly Stack<IEnumerator> stack_ = new Stack<IEnumerator>();
		internal object wait_;
		internal int waitFrame_;
		internal float waitUntil_;
		internal bool done_;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			owner_ = owner;
			routine_ = routine;
			stack_.Push(routine);
		}

		internal void Stop() { done_ = true; stack_.Clear(); }

		internal bool WaitsForEndOfFrame { get { return wait_ is WaitForEndOfFrame; } }

		/// <summary>True when what the coroutine waits for (other than the end of frame) is over.</summary>
		internal bool Ready()
		{
			if (done_) return false;
			switch (wait_)
			{
				case WaitForEndOfFrame _: return false;
				case WaitForSeconds _: return Time.time >= waitUntil_;
				case Coroutine other: return other.done_;
				case AsyncOperation op: return op.isDone;
				default: return Time.frameCount > waitFrame_;
			}
		}

		/// <summary>Runs the coroutine until its next yield.</summary>
		internal void Advance()
		{
			while (!done_ && stack_.Count > 0)
			{
				IEnumerator e = stack_.Peek();
				bool moved;
				try { moved = e.MoveNext(); }
				catch (Exception ex)
				{
					Debug.LogException(ex);
					Stop();
					break;
				}
				if (done_) break;
				if (!moved) { stack_.Pop(); continue; }
				object y = e.Current;
				if (y is IEnumerator nested) { stack_.Push(nested); continue; }
				wait_ = y;
				waitFrame_ = Time.frameCount;
				if (y is WaitForSeconds w) waitUntil_ = Time.time + w.seconds_;
				return;
			}
			done_ = true;
			owner_.coroutines_.Remove(this);
		}
	}
}
