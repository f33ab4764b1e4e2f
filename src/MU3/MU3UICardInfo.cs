/*
 * Builds and runs one card-result display. initialize creates a card-get animation for the card's
 * rarity through createCardGet, then character info, skill and limit-break widgets, starts the
 * main animator, and plays a sound effect and a character voice. Each frame, Update starts the
 * limit-break widget while the main animator sits in its limit-break loop. skip fast-forwards both
 * animators and the widget and stops the sounds. The caller polls isEnd, which fires the out
 * triggers until the card-get animator reaches its out state. initialize must run first, because
 * every other method uses the animators and widget it creates.
 */
using UnityEngine;
using CardMaker.MU3.DB;
using CardMaker.Common;
using Sound = CardMaker.Common.Sound;

namespace CardMaker.MU3 {
	public class MU3UICardInfo : MonoBehaviour {
		/// <summary>
		/// These hashes are compared with the short-name hash reported by
		/// GetCurrentAnimatorStateInfo. The CardGet In/Out pairs are picked per rarity in
		/// createCardGet, and SRPlus maps to states ending in "SRP".
		/// </summary>
		public static readonly int AnimationID_NEW_In = Animator.StringToHash ("NEW_In");
		public static readonly int AnimationID_LimitBreak_In = Animator.StringToHash ("LimitBreak_In");
		public static readonly int AnimationID_NEW_Loop = Animator.StringToHash ("NEW_Loop");
		public static readonly int AnimationID_LimitBreak_Loop = Animator.StringToHash ("LimitBreak_Loop");
		public static readonly int AnimationID_CardGet_In_N = Animator.StringToHash ("CardGet_In_N");
		public static readonly int AnimationID_CardGet_In_R = Animator.StringToHash ("CardGet_In_R");
		public static readonly int AnimationID_CardGet_In_SR = Animator.StringToHash ("CardGet_In_SR");
		public static readonly int AnimationID_CardGet_In_SRPlus = Animator.StringToHash ("CardGet_In_SRP");
		public static readonly int AnimationID_CardGet_In_SSR = Animator.StringToHash ("CardGet_In_SSR");
		public static readonly int AnimationID_CardGet_Out_N = Animator.StringToHash ("CardGet_Out_N");
		public static readonly int AnimationID_CardGet_Out_R = Animator.StringToHash ("CardGet_Out_R");
		public static readonly int AnimationID_CardGet_Out_SR = Animator.StringToHash ("CardGet_Out_SR");
		public static readonly int AnimationID_CardGet_Out_SRPlus = Animator.StringToHash ("CardGet_Out_SRP");
		public static readonly int AnimationID_CardGet_Out_SSR = Animator.StringToHash ("CardGet_Out_SSR");

		[SerializeField]
		private GameObject	prefabSkill_ = null;

		[SerializeField]
		private GameObject	prefabCharaInfo_ = null;

		[SerializeField]
		private GameObject	prefabLimitBreak_ = null;

		[SerializeField]
		private GameObject	prefabCardGet_ = null;

		[SerializeField]
		private Transform	transSkill_ = null;

		[SerializeField]
		private Transform	transCharaInfo_ = null;

		[SerializeField]
		private Transform	transLimitBreak_ = null;

		[SerializeField]
		private Animator	animator_ = null;

		/// <summary>
		/// animatorCardGet_ and both state IDs are filled by createCardGet during initialize. isEnd
		/// compares the card-get animator's current state with animStateIdOut_.
		/// </summary>
		private Animator	animatorCardGet_ = null;
		private MU3UILimitBreak	limitBreak_ = null;
		private int			animStateIdIn_ = 0, animStateIdOut_ = 0;

		/// <summary>
		/// These hold the sounds started in initialize so that stopSound can cut them. They are set
		/// back to Invalid after stopping.
		/// </summary>
		private Sound.HandleInfo
			se_ = Sound.HandleInfo.Invalid,
			voice_ = Sound.HandleInfo.Invalid;

		public void initialize(MU3GachaRollInfo.UserCardLog userCard)
		{
			createCardGet(out animatorCardGet_, out animStateIdIn_, out animStateIdOut_, prefabCardGet_, transform, userCard.cardData_);
			GameObject obj = Utility.Instantiate (prefabCharaInfo_, transCharaInfo_, null);
			MU3UICharaInfo uiChara = obj.GetComponent<MU3UICharaInfo> ();
			uiChara.initialize (userCard.cardData_);
			obj = Utility.Instantiate (prefabSkill_, transSkill_, null);
			MU3UISkill uiSkill = obj.GetComponent<MU3UISkill> ();
			uiSkill.initialize (userCard.cardData_, userCard.IsChoKaika);
			limitBreak_ = Utility.Instantiate<MU3UILimitBreak> (prefabLimitBreak_, transLimitBreak_);
			limitBreak_.initialize (userCard);
			// State is 0 when the card was not owned before (prevOwnCount_ of 0 or below) and 1
			// otherwise. For example, a count of 0 gives 0 and a count of 2 gives 1. The In
			// trigger then starts the animation from that state.
			animator_.SetInteger (MU3Static.AnimID_State, (userCard.prevOwnCount_ <= 0) ? 0 : 1);
			animator_.SetTrigger (MU3Static.AnimID_In);

			var soundMngr = CommonContext.Instance.SoundManager;
			se_ = soundMngr.play (Sound.SoundManager.Project.MU3, 229);

			int voiceId;
			// N and R share one voice ID, and SR and SRPlus share another. SSR and any other
			// rarity fall to the default.
			switch (userCard.cardData_.Rarity) {
			case DataStudio.RarityType.N:
			case DataStudio.RarityType.R:
				voiceId = 102;
				break;
			case DataStudio.RarityType.SR:
			case DataStudio.RarityType.SRPlus:
				voiceId = 103;
				break;
			default:
				voiceId = 266;
				break;
			}
			voice_ = soundMngr.playCharaVoice (Sound.SoundManager.Project.MU3, voiceId, userCard.cardData_.CharaID.GetID ());
		}

		/// <summary>
		/// Hands back, through the out parameters, the Animator of the branch matching the card's
		/// rarity and that branch's In/Out state hashes. The prefab must contain all five named
		/// branches, and the chosen branch must contain DMY_Card, because neither lookup is
		/// null-checked. SetAsFirstSibling places the instance first among the parent's children.
		/// </summary>
		public static void createCardGet(out Animator animator, out int animStateIdIn, out int animStateIdOut, GameObject prefab, Transform parent, DataStudio.CardData cardData)
		{
			GameObject cardInfoGet = Utility.Instantiate (prefab, parent);
			Transform t = cardInfoGet.transform;
			t.SetAsFirstSibling ();

			DataStudio.RarityType rarity = cardData.Rarity;
			Transform cardGetN		= Utility.findChildRecursive (t, "ANM_CMN_CardGet_In_N");
			Transform cardGetR		= Utility.findChildRecursive (t, "ANM_CMN_CardGet_In_R");
			Transform cardGetSR		= Utility.findChildRecursive (t, "ANM_CMN_CardGet_In_SR");
			Transform cardGetSRPlus	= Utility.findChildRecursive (t, "ANM_CMN_CardGet_In_SRP");
			Transform cardGetSSR	= Utility.findChildRecursive (t, "ANM_CMN_CardGet_In_SSR");

			Transform activeObj;
			// Each case deactivates the four other branches, so only the matching one stays
			// active. SSR shares the default case, so any rarity not listed also uses the SSR
			// branch.
			switch (rarity) {
			case DataStudio.RarityType.N:
				animStateIdIn		= AnimationID_CardGet_In_N;
				animStateIdOut		= AnimationID_CardGet_Out_N;
				animator			= cardGetN.GetComponent<Animator>();
				cardGetR.gameObject.SetActive (false);
				cardGetSR.gameObject.SetActive (false);
				cardGetSRPlus.gameObject.SetActive (false);
				cardGetSSR.gameObject.SetActive (false);
				activeObj = cardGetN;
				break;
			case DataStudio.RarityType.R:
				animStateIdIn		= AnimationID_CardGet_In_R;
				animStateIdOut		= AnimationID_CardGet_Out_R;
				animator			= cardGetR.GetComponent<Animator>();
				cardGetN.gameObject.SetActive (false);
				cardGetSR.gameObject.SetActive (false);
				cardGetSRPlus.gameObject.SetActive (false);
				cardGetSSR.gameObject.SetActive (false);
				activeObj = cardGetR;
				break;
			case DataStudio.RarityType.SR:
				animStateIdIn		= AnimationID_CardGet_In_SR;
				animStateIdOut		= AnimationID_CardGet_Out_SR;
				animator			= cardGetSR.GetComponent<Animator>();
				cardGetN.gameObject.SetActive (false);
				cardGetR.gameObject.SetActive (false);
				cardGetSRPlus.gameObject.SetActive (false);
				cardGetSSR.gameObject.SetActive (false);
				activeObj = cardGetSR;
				break;
			case DataStudio.RarityType.SRPlus:
				animStateIdIn		= AnimationID_CardGet_In_SRPlus;
				animStateIdOut		= AnimationID_CardGet_Out_SRPlus;
				animator			= cardGetSRPlus.GetComponent<Animator>();
				cardGetN.gameObject.SetActive (false);
				cardGetR.gameObject.SetActive (false);
				cardGetSR.gameObject.SetActive (false);
				cardGetSSR.gameObject.SetActive (false);
				activeObj = cardGetSRPlus;
				break;
			case DataStudio.RarityType.SSR:
			default:
				animStateIdIn		= AnimationID_CardGet_In_SSR;
				animStateIdOut		= AnimationID_CardGet_Out_SSR;
				animator			= cardGetSSR.GetComponent<Animator>();
				cardGetN.gameObject.SetActive (false);
				cardGetR.gameObject.SetActive (false);
				cardGetSRPlus.gameObject.SetActive (false);
				cardGetSR.gameObject.SetActive (false);
				activeObj = cardGetSSR;
				break;
			}

			// The large (L) card texture is loaded by card ID and applied only to DMY_Card inside
			// the active branch.
			SurfboardCast dmyCard = Utility.findChildRecursive<SurfboardCast>(activeObj, "DMY_Card");
			Texture2D tex = MU3ResourceManager.loadCharaCardTexture(cardData.GetID(), UiResourceKindID.Card, MU3ResourceManager.UIResourceSize.L);
			dmyCard.SetTexture(tex);
		}

		/// <summary>
		/// dt is AnimatorState.FixedDeltaTime, and time adds up dt for each manual step. The main
		/// animator is stepped manually while it is in NEW_In, or while it is in LimitBreak_In
		/// until the summed time reaches 60. Then the card-get animator is skipped to its In state,
		/// the limit-break widget is skipped, both animators are passed 0.8 through skipUntil, and
		/// the sounds are stopped.
		/// </summary>
		public void skip()
		{
			float dt = AnimatorState.FixedDeltaTime;
			AnimatorStateInfo state = animator_.GetCurrentAnimatorStateInfo (0);
			float time = 0f;
			// Only LimitBreak_In is capped by time; the NEW_In condition has no time limit.
			while (AnimationID_NEW_In == state.shortNameHash ||
				   (AnimationID_LimitBreak_In == state.shortNameHash && time < 60f)) {
				animator_.Update (dt);
				state = animator_.GetCurrentAnimatorStateInfo (0);
				time += dt;
			}

			AnimatorState.skip (animatorCardGet_, animStateIdIn_);
			limitBreak_.skip (dt);
			AnimatorState.skipUntil (animator_, 0.8f);
			AnimatorState.skipUntil (animatorCardGet_, 0.8f);
			stopSound ();
		}

		/// <summary>
		/// Returns normalizedTime while in a loop state. For a looping state this counts completed
		/// loops in its integer part, so 2.5 means two and a half passes. An In state returns 0,
		/// and any other state returns 1.
		/// </summary>
		public float getLoopNormalizedTime()
		{
			AnimatorStateInfo state = animator_.GetCurrentAnimatorStateInfo (0);
			if (AnimationID_NEW_Loop == state.shortNameHash ||
				AnimationID_LimitBreak_Loop == state.shortNameHash) {
				return state.normalizedTime;
			}
			else if (AnimationID_NEW_In == state.shortNameHash ||
					 AnimationID_LimitBreak_In == state.shortNameHash) {
				return 0f;
			}
			return 1f;
		}
			
		/// <summary>
		/// Until the card-get animator is in its out state, every call sets the Out trigger on both
		/// animators and returns false. Once it is in that state, the method returns true when
		/// normalizedTime reaches 1, so it is meant to be polled each frame.
		/// </summary>
		public bool isEnd()
		{
			AnimatorStateInfo stateCardGet = animatorCardGet_.GetCurrentAnimatorStateInfo (0);
			if (stateCardGet.shortNameHash != animStateIdOut_) {
				animator_.SetTrigger (MU3Static.AnimID_Out);
				animatorCardGet_.SetTrigger (MU3Static.AnimID_Out);
				return false;
			}

			return (1.0f <= stateCardGet.normalizedTime);
		}

		void Update()
		{
			AnimatorStateInfo state = animator_.GetCurrentAnimatorStateInfo (0);
			// This check runs every frame, so limitBreak_.play is called on each frame the state
			// stays in LimitBreak_Loop, not just once.
			if (AnimationID_LimitBreak_Loop == state.shortNameHash) {
				limitBreak_.play ();
			}
		}

		void stopSound()
		{
			var soundMngr = CommonContext.Instance.SoundManager;
			soundMngr.stop (se_);
			soundMngr.stop (voice_);
			// Resetting to Invalid means a later call stops nothing that is still held.
			se_ = voice_ = Sound.HandleInfo.Invalid;
		}
	}
}
