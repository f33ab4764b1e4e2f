// Stands in for the Unity engine: Animator and AnimationCurve. The Animator keeps its parameters and the state set by Play; nothing plays.
using System;
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public struct AnimatorStateInfo
	{
		internal int hash_;
		internal float normalizedTime_;
		public int shortNameHash { get { return hash_; } }
		public float normalizedTime { get { return normalizedTime_; } }
		/// <summary>Seconds the state lasts: no clip is loaded, so zero.</summary>
		public float length { get { return 0f; } }
	}

	public class Animator : Behaviour
	{
		// parameters and states are run-time values: a copy made by Instantiate starts without them
		[NonSerialized] readonly Dictionary<int, int> ints_ = new Dictionary<int, int>();
		[NonSerialized] readonly HashSet<int> triggers_ = new HashSet<int>();
		[NonSerialized] readonly Dictionary<int, AnimatorStateInfo> states_ = new Dictionary<int, AnimatorStateInfo>();

		/// <summary>The CRC-32 of the name, as the engine hashes state and parameter names.</summary>
		public static int StringToHash(string name)
		{
			uint crc = 0xFFFFFFFFu;
			foreach (byte b in Encoding.UTF8.GetBytes(name ?? ""))
			{
				crc ^= b;
				for (int k = 0; k < 8; ++k) crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320u : crc >> 1;
			}
			return (int)~crc;
		}

		/// <summary>No controller is loaded, so the animator is initialized as soon as it is active.</summary>
		public bool isInitialized { get { return isActiveAndEnabled; } }
		public float speed { get; set; } = 1f;

		public void SetTrigger(int id) { triggers_.Add(id); }
		public void ResetTrigger(int id) { triggers_.Remove(id); }
		public void SetInteger(int id, int value) { ints_[id] = value; }
		public int GetInteger(string name) { return GetInteger(StringToHash(name)); }
		public int GetInteger(int id) { return ints_.TryGetValue(id, out int v) ? v : 0; }

		public void Play(string stateName, int layer = -1, float normalizedTime = 0f) { Play(StringToHash(stateName), layer, normalizedTime); }
		public void Play(int stateNameHash, int layer = -1, float normalizedTime = 0f)
		{
			states_[layer < 0 ? 0 : layer] = new AnimatorStateInfo { hash_ = stateNameHash, normalizedTime_ = float.IsInfinity(normalizedTime) ? 0f : normalizedTime };
		}

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return states_.TryGetValue(layerIndex, out AnimatorStateInfo s) ? s : default(AnimatorStateInfo);
		}

		/// <summary>Nothing plays, so no transition is under way.</summary>
		public bool IsInTransition(int layerIndex) { return false; }

		/// <summary>Nothing is animated: time does not move the state.</summary>
		public void Update(float deltaTime) { }
	}

	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;
		public Keyframe(float time, float value) { this.time = time; this.value = value; inTangent = outTangent = 0f; }
		public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		public AnimationCurve(params Keyframe[] keys) { this.keys = keys ?? new Keyframe[0]; }

		/// <summary>A curve from (timeStart, valueStart) to (timeEnd, valueEnd) with flat ends.</summary>
		public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
		{
			if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
			return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
		}

		/// <summary>The value at the time: a cubic Hermite between neighbouring keys, clamped at both ends.</summary>
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; ++i)
				if (time <= keys[i].time)
				{
					Keyframe a = keys[i - 1], b = keys[i];
					float dt = b.time - a.time;
					if (dt <= 0f) return b.value;
					float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
					return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * a.outTangent * dt
						+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * b.inTangent * dt;
				}
			return keys[keys.Length - 1].value;
		}
	}
}
