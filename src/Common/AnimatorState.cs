using UnityEngine;

namespace CardMaker.Common
{
	/// <summary>
	/// Checks and jumps on layer 0 of an Animator; states are given by short name hash.
	/// </summary>
	public static class AnimatorState
	{
		/// <summary>
		/// Step used when an animator is advanced by hand.
		/// </summary>
		public const float FixedDeltaTime = 1.0f / 60.0f;

		public static bool stateEquals(this Animator animator, int hash)
		{
			return animator.GetCurrentAnimatorStateInfo(0).shortNameHash == hash;
		}

		public static bool isEnd(this Animator animator, int hash, float end = 1.0f)
		{
			return isEnd(animator.GetCurrentAnimatorStateInfo(0), hash, end);
		}

		public static bool isEnd(AnimatorStateInfo state, int hash, float end = 1.0f)
		{
			return state.shortNameHash == hash && end <= state.normalizedTime;
		}

		/// <summary>
		/// Jumps to the start of the state.
		/// </summary>
		public static void skipUntil(this Animator animator, int hash)
		{
			animator.Play(hash, 0, 0.0f);
		}

		/// <summary>
		/// Jumps within the current state to the normalized time.
		/// </summary>
		public static void skipUntil(this Animator animator, float normalizedTime)
		{
			animator.Play(animator.GetCurrentAnimatorStateInfo(0).shortNameHash, 0, normalizedTime);
		}

		/// <summary>
		/// Jumps to the end of the state.
		/// </summary>
		public static void skip(this Animator animator, int hash)
		{
			animator.Play(hash, 0, 1.0f);
		}
	}
}
