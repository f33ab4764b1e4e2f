/*
 * Runs the reveal of one gacha card as a state machine that Update advances every frame.
 * initialize loads the card image and leaves the button disabled. open or openWithoutCut starts
 * the intro animation with a sound. N and R cards, and cards opened without the cut, then go
 * straight to the loop animation. SR, SRPlus and SSR cards first spawn a fade overlay and then a
 * cut-in on a canvas. When the cut-in ends they reach Opened, which is what isOpened reports.
 * setOnClick forwards button clicks with this card, and skip shortens the intro or the cut-in.
 */
using System;
using CardMaker.Common;
using CardMaker.Common.Sound;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.MU3.DataStudio;
using CardMaker.MU3.DB;

namespace CardMaker.MU3
{
	/// <summary>
	/// ガチャのカードのUI
	/// </summary>
	public class MU3UIGachaCard : MonoBehaviour
	{
		/// <summary>
		/// Fade and Cut are used only by SR, SRPlus and SSR cards opened with open. Get waits for
		/// the loop animation to start, and Opened is final.
		/// </summary>
		private enum State
		{
			Close,
			Open,
			OpenNoCut,
			Fade,
			Cut,
			Get,
			Opened,
		}

		[SerializeField]
		private GameObject prefabIconNew_;
		[SerializeField]
		private GameObject prefabCutSR_;
		[SerializeField]
		private GameObject prefabCutSSR_;
		[SerializeField]
		private GameObject prefabFade_;
		[SerializeField]
		private Animator animator_;
		[SerializeField]
		private Image image_;
		[SerializeField]
		private Transform transIconNew_;
		[SerializeField]
		private Button button_;

		private MU3GachaRollInfo.UserCardLog userCardLog_;
		private Action<MU3UIGachaCard> onClick_ = null;
		private State state_ = State.Close;
		private Animator animatorFade_ = null;
		private MU3UIOpenCardCut openCardCut_ = null;
		/// <summary>
		/// Kept so that skip can stop the rarity sound while a cut-in is playing.
		/// </summary>
		private HandleInfo se_ = HandleInfo.Invalid;

		public void initialize(MU3GachaRollInfo.UserCardLog userCardLog)
		{
			userCardLog_ = userCardLog;
			image_.sprite = MU3ResourceManager.loadCharaCardImage(userCardLog.cardId_, UiResourceKindID.Card, MU3ResourceManager.UIResourceSize.S);
			transIconNew_.gameObject.SetActive(false);
			button_.interactable = false;
		}

		public void open()
		{
			// Both open methods act only from Close, so repeated calls cannot restart the
			// animation or the sound.
			if (State.Close != state_)
			{
				return;
			}

			animator_.SetTrigger(MU3Static.AnimID_In);
			CommonContext commonContext = CommonContext.Instance;
			int soundID = 0;
			switch (userCardLog_.cardData_.Rarity)
			{
				case RarityType.N:
				case RarityType.R:
					soundID = (int)SoundID.MU3.TRAIN_RARITY01;
					break;
				case RarityType.SR:
				case RarityType.SRPlus:
					soundID = (int)SoundID.MU3.TRAIN_RARITY02;
					break;
				// The default label shares the SSR case, so any rarity not listed plays the SSR
				// sound.
				default:
				case RarityType.SSR:
					soundID = (int)SoundID.MU3.TRAIN_RARITY03;
					break;
			}
			se_ = commonContext.SoundManager.play(SoundManager.Project.MU3, soundID, 1.0f, false, Priority.SE);
			state_ = State.Open;
		}

		public void openWithoutCut()
		{
			if (State.Close != state_)
			{
				return;
			}
			animator_.SetTrigger(MU3Static.AnimID_In);
			CommonContext commonContext = CommonContext.Instance;
			se_ = commonContext.SoundManager.play(SoundManager.Project.MU3, (int)SoundID.MU3.TRAIN_RARITY01, 1.0f, false, Priority.SE);
			state_ = State.OpenNoCut;
		}

		public bool isOpened()
		{
			return State.Opened == state_;
		}

		public void setOnClick(Action<MU3UIGachaCard> onClick)
		{
			// removeOnClick undoes this by clearing every listener on the button.
			button_.onClick.AddListener(onClickInternal);
			onClick_ = onClick;
			button_.interactable = true;
			// The new-card icon is built only for cards whose log has IsFirstTimeKaika set. The
			// holder's image component is disabled and the prefab is instantiated under it.
			if (userCardLog_.IsFirstTimeKaika)
			{
				transIconNew_.gameObject.SetActive(true);
				Utility.disableImageComponent(transIconNew_);
				Utility.Instantiate(prefabIconNew_, transIconNew_);
			}
			else
			{
				transIconNew_.gameObject.SetActive(false);
			}
		}

		public void removeOnClick()
		{
			button_.onClick.RemoveAllListeners();
			onClick_ = null;
			button_.interactable = false;
		}

		public void skip()
		{
			// In Open, the intro animation jumps to its end, so Update advances on the next frame.
			// In any other state, something happens only while a cut-in exists, that is in Cut:
			// the cut-in is skipped and the sound stops. In Fade, skip does nothing.
			switch (state_)
			{
				case State.Open:
					animator_.skipUntil(MU3Static.AnimID_In);
					break;
				default:
					if (null != openCardCut_)
					{
						openCardCut_.skip();
						CommonContext.Instance.SoundManager.stop(se_);
						se_ = HandleInfo.Invalid;
					}
					break;
			}
		}

		private void Update()
		{
			switch (state_)
			{
				case State.Open:
					if (animator_.isEnd(MU3Static.AnimID_In))
					{
						// N and R cards loop at once and finish through Get. The SR tiers first
						// spawn the fade overlay.
						switch (userCardLog_.cardData_.Rarity)
						{
							case RarityType.N:
							case RarityType.R:
								animator_.SetTrigger(MU3Static.AnimID_Loop);
								state_ = State.Get;
								break;
							case RarityType.SR:
							case RarityType.SSR:
							case RarityType.SRPlus:
								playFade();
								state_ = State.Fade;
								break;
						}
					}
					break;
				case State.OpenNoCut:
					if (animator_.isEnd(MU3Static.AnimID_In))
					{
						animator_.SetTrigger(MU3Static.AnimID_Loop);
						state_ = State.Get;
					}
					break;

				case State.Fade:
					// When the fade-in ends, the card starts looping behind the overlay, the
					// overlay fades out and the cut-in is spawned.
					if (animatorFade_.isEnd(MU3Static.AnimID_In))
					{
						animator_.SetTrigger(MU3Static.AnimID_Loop);
						animatorFade_.SetTrigger(MU3Static.AnimID_Out);
						playCut();
						state_ = State.Cut;
					}
					break;

				case State.Cut:
					if (openCardCut_.isEnd())
					{
						// Both overlays are destroyed through ref, so their fields are reset for
						// later checks such as the one in skip.
						Utility.destroyGameObject(ref animatorFade_);
						Utility.destroyGameObject(ref openCardCut_);
						animator_.SetTrigger(MU3Static.AnimID_Loop);
						state_ = State.Opened;
					}
					break;

				case State.Get:
					if (animator_.stateEquals(MU3Static.AnimID_Loop))
					{
						state_ = State.Opened;
					}
					break;
			}
		}

		private void onClickInternal()
		{
			if (null != onClick_)
			{
				onClick_(this);
			}
		}

		private Canvas getCanvas()
		{
			// The nearest parent Canvas is preferred, so the overlays share the card's canvas.
			// Otherwise the shared dialog-layer canvas is used.
			Canvas canvas = Utility.findParentRecursive<Canvas>(this.transform);
			if (null != canvas)
			{
				return canvas;
			}
			return CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog);
		}

		private void playFade()
		{
			Canvas canvas = getCanvas();
			animatorFade_ = Utility.Instantiate<Animator>(prefabFade_, canvas.transform);
		}

		private void playCut()
		{
			Canvas canvas = getCanvas();
			switch (userCardLog_.cardData_.Rarity)
			{
				case RarityType.SR:
				case RarityType.SRPlus:
					openCardCut_ = Utility.Instantiate<MU3UIOpenCardCut>(prefabCutSR_, canvas.transform);
					break;
				// As in open, unlisted rarities use the SSR cut-in.
				default:
				case RarityType.SSR:
					openCardCut_ = Utility.Instantiate<MU3UIOpenCardCut>(prefabCutSSR_, canvas.transform);
					break;
			}
			openCardCut_.initialize(userCardLog_.cardData_);
			if (null != animatorFade_)
			{
				// The cut-in was just added as the last child, so the fade is moved back on top of
				// it while it fades out.
				animatorFade_.transform.SetAsLastSibling();
			}
		}
	}
}
