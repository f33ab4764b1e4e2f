// Stands in for the Unity engine: UnityEvent and UnityAction (listener lists that Invoke calls in order).
using System;
using System.Collections.Generic;

namespace UnityEngine.Events
{
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	public abstract class UnityEventBase
	{
		/// <summary>Listeners added at run time are not copied by Instantiate: the copy starts empty.</summary>
		internal UnityEventBase CloneForInstantiate() { return (UnityEventBase)Activator.CreateInstance(GetType(), true); }

		// a listener that throws is logged and the others still run, as in the engine
		internal static void Run<TDelegate>(List<TDelegate> listeners, Action<TDelegate> call)
		{
			foreach (TDelegate l in listeners.ToArray())
			{
				try { call(l); }
				catch (Exception ex) { Debug.LogException(ex); }
			}
		}
	}

	[Serializable]
	public class UnityEvent : UnityEventBase
	{
		readonly List<UnityAction> listeners_ = new List<UnityAction>();
		public void AddListener(UnityAction call) { listeners_.Add(call); }
		public void RemoveListener(UnityAction call) { listeners_.Remove(call); }
		public void RemoveAllListeners() { listeners_.Clear(); }
		public void Invoke() { Run(listeners_, l => l()); }
	}

	[Serializable]
	public abstract class UnityEvent<T0> : UnityEventBase
	{
		readonly List<UnityAction<T0>> listeners_ = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) { listeners_.Add(call); }
		public void Invoke(T0 arg0) { Run(listeners_, l => l(arg0)); }
	}
}
