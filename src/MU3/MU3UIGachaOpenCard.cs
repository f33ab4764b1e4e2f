/*
 * Plays the gacha card-opening sequence for the current roll. It builds one card UI per rolled
 * card in one of three slot layouts, then reveals the cards one at a time through a state machine
 * driven from Update. Each reveal goes through Open, an optional card info view (Get), a bonus
 * dialog if the card was already at its own-count max (Limit), and an awake effect (Awake), then
 * waits for the next card (OpenWait). The skip button reveals all remaining lower-rarity cards at
 * once and totals their limit bonuses in one dialog. Once every card is open, an end button or a
 * timeout shows the final bonus dialog, plays the out animation and calls OnEnd.
 */
using System;
using DB = CardMaker.MU3.DB;
using DataStudio = CardMaker.MU3.DataStudio;
using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.MU3.DB;
using CardMaker.MU3.DataStudio;
namespace CardMaker.MU3 {
	public class MU3UIGachaOpenCard : MonoBehaviour {
		/// <summary>
		/// Update checks whichever of these loop and out states the animator reached, so each of
		/// the three layouts can finish In and Out.
		/// </summary>
		private static readonly int AnimID_Loop1 = Animator.StringToHash("loop_Card01");
		private static readonly int AnimID_Loop5 = Animator.StringToHash("loop_Card05");
		private static readonly int AnimID_Loop11 = Animator.StringToHash("loop_Card11");
		private static readonly int AnimID_Out1 = Animator.StringToHash("out_Card01");
		private static readonly int AnimID_Out5 = Animator.StringToHash("out_Card05");
		private static readonly int AnimID_Out11 = Animator.StringToHash("out_Card11");
		/// <summary>
		/// Limit, Dialog and End have no Update case; the sequence stays in them until a dialog
		/// callback sets the next state.
		/// </summary>
		public enum State {
			In, Wait, Open, OpenAll, Get, Limit, GetWait, Awake, OpenWait, OpenEnd, Dialog, OutWait, Out, End,
		};

		[SerializeField]
		private GameObject prefabCardR_ = null;
		[SerializeField]
		private GameObject prefabCardSR_ = null;
		[SerializeField]
		private GameObject prefabCardSSR_ = null;
		[SerializeField]
		private GameObject prefabTouchScreen_ = null;
		[SerializeField]
		private GameObject prefabCardInfo_ = null;
		[SerializeField]
		private GameObject prefabAwake_ = null;
		[SerializeField]
		private GameObject prefabAwakeMore_ = null;
		[SerializeField]
		private GameObject prefabBonusDialog_ = null;
		[SerializeField]
		private GameObject prefabSkipButton_ = null;
		[SerializeField]
		private GameObject prefabButton_ = null;
		[SerializeField]
		private GameObject prefabCardPreview_ = null;
		[SerializeField]
		private Animator animator_ = null;
		[SerializeField]
		private Image[] card1_ = null;
		[SerializeField]
		private Image[] card5_ = null;
		[SerializeField]
		private Image[] card11_ = null;
		[SerializeField]
		private Transform transButton_ = null;
		[SerializeField]
		private Button buttonScreen_ = null;
		/// <summary>
		/// Times in seconds. InputWaitTime is the minimum time before a tap counts, WaitTime the
		/// auto-advance delay before the first card, and OpenWaitTime the auto-advance delay
		/// between cards.
		/// </summary>
		private const float InputWaitTime = 0.1f;
		private const float WaitTime = 5.0f;
		private const float OpenWaitTime = 1.3f;
		private MU3GachaRollInfo gachaRollInfo_ = null;
		private MU3UIGachaCard[] uiCards_ = null;
		private GameObject touchScreen_ = null;
		private CommonDialogButton button_ = null;
		public Action OnEnd { set; get; }
		private int current_ = 0;
		private float time_ = 0.0f;
		private State state_ = State.In;
		/// <summary>
		/// Bit i marks card i, with masks built as 1 &lt;&lt; i, so they distinguish indices 0 to
		/// 31. opened_ marks cards already revealed, and skipped_ marks those revealed by the skip
		/// button.
		/// </summary>
		private System.Collections.Specialized.BitVector32 opened_ = new System.Collections.Specialized.BitVector32();
		private System.Collections.Specialized.BitVector32 skipped_ = new System.Collections.Specialized.BitVector32();
		private MU3UIButton buttonSkip_ = null;
		private MU3UICardInfo cardInfo_ = null;
		private MU3UIOpenFlower openFlower_ = null;
		private MU3UICardPreview cardPreview_ = null;
		/// <summary>
		/// Currency shown by the bonus dialogs. It starts at the roll's previous amount and grows
		/// by each limit bonus, clamped to MaxCurrency.
		/// </summary>
		private long money_ = 0L;
		/// <summary>
		/// A tap counts only if onClickFullScreen ran after the last enableTouchScreen and the
		/// full-screen button is still shown.
		/// </summary>
		private bool IsTouch { get { return isTouchScreen_ && buttonScreen_.gameObject.activeSelf; } }

		private bool isTouchScreen_ = false;
		/// <summary>
		/// Clears any earlier tap so that only a fresh one advances the sequence.
		/// </summary>
		private void enableTouchScreen() {
			buttonScreen_.gameObject.SetActive(true);
			isTouchScreen_ = false;
		}

		private void Awake() {
			Utility.disableImageComponent(transButton_);
			gachaRollInfo_ = MU3Context.Instance.User.GachaRollInfo;
			uiCards_ = new MU3UIGachaCard[gachaRollInfo_.NumCards];
			Image[] cards = null;
			// Up to GachaRollCounts[0] cards use card1_, up to GachaRollCounts[1] use card5_, and
			// more use card11_; the other two layouts are hidden. The chosen array needs an entry
			// for each rolled card.
			if (gachaRollInfo_.NumCards <= MU3Static.GachaRollCounts[0]) {
				cards = card1_;
				Utility.disableGameObjects(card5_);
				Utility.disableGameObjects(card11_);
			} else if (gachaRollInfo_.NumCards <= MU3Static.GachaRollCounts[1]) {
				cards = card5_;
				Utility.disableGameObjects(card1_);
				Utility.disableGameObjects(card11_);
			} else {
				cards = card11_;
				Utility.disableGameObjects(card1_);
				Utility.disableGameObjects(card5_);
			}
			Utility.disableComponents(cards);
			for (int i = 0; i < gachaRollInfo_.NumCards; ++i) {
				var cardLog = getCardLog(i);
				// N and R share the R prefab, and SR and SRPlus share the SR prefab; SSR and any
				// other rarity fall through to the SSR prefab.
				switch (cardLog.cardData_.Rarity) {
				case RarityType.N:
				case RarityType.R:
					uiCards_[i] = Utility.Instantiate(prefabCardR_, cards[i].transform).GetComponent<MU3UIGachaCard>();
					break;
				case RarityType.SR:
				case RarityType.SRPlus:
					uiCards_[i] = Utility.Instantiate(prefabCardSR_, cards[i].transform).GetComponent<MU3UIGachaCard>();
					break;
				case RarityType.SSR:
				default:
					uiCards_[i] = Utility.Instantiate(prefabCardSSR_, cards[i].transform).GetComponent<MU3UIGachaCard>();
					break;
				}

				// Set before initialize so the card UI is built with this value.
				cardLog.IsFirstTimeKaika = gachaRollInfo_.IsFirstTimeKaika(cardLog.cardId_);
				uiCards_[i].initialize(cardLog);
			}

			money_ = gachaRollInfo_.PrevMoney;

			touchScreen_ = Utility.Instantiate(prefabTouchScreen_, transform);
			touchScreen_.SetActive(false);

			buttonSkip_ = Utility.Instantiate(prefabSkipButton_, transform).GetComponent<MU3UIButton>();
			buttonSkip_.transform.localPosition = new Vector3(393, -855, 0);
			buttonSkip_.OnClick = onClickSkipButton;
			buttonSkip_.gameObject.SetActive(false);

			buttonScreen_.onClick.AddListener(onClickFullScreen);
			buttonScreen_.gameObject.SetActive(false);
		}

		private void Start() {
			// The state integer is the card count, which selects the loop animation that the In
			// state waits on.
			animator_.SetInteger(MU3Static.AnimID_State, gachaRollInfo_.NumCards);
			CommonContext.Instance.SoundManager.play(SoundManager.Project.MU3, SoundID.MU3.VO_COM0389);
		}

		private void Update() {
			switch (state_) {
			case State.In:
				var state1 = animator_.GetCurrentAnimatorStateInfo(0);
				// Enters Wait once the intro loop of the active layout has finished.
				if (AnimatorState.isEnd(state1, AnimID_Loop1, 1.0f) ||
					AnimatorState.isEnd(state1, AnimID_Loop5, 1.0f) ||
					AnimatorState.isEnd(state1, AnimID_Loop11, 1.0f)) {
					touchScreen_.SetActive(true);
					EnableSkipButton = true;
					enableTouchScreen();
					state_ = State.Wait;
				}
				break;
			case State.Wait:
				time_ += Time.deltaTime;
				// Example: a tap at 0.05 s is ignored and a tap at 0.2 s opens the first card;
				// with no tap, the card opens at 5.0 s.
				if ((InputWaitTime <= time_ && IsTouch) || WaitTime <= time_) {
					Utility.destroyGameObject(ref touchScreen_);
					open();
				}
				break;
			case State.Open:
				time_ += Time.deltaTime;
				// A tap hurries the current card's animation, and once the card reports opened its
				// result steps begin.
				if (InputWaitTime <= time_ && MU3Static.IsTouch) {
					uiCards_[current_].skip();
				}

				if (uiCards_[current_].isOpened()) {
					time_ = 0.0f;
					getCard();
				}
				break;
			// Reached from the skip button. current_ is the last card it revealed, so waiting on
			// that card waits for the whole batch.
			case State.OpenAll:
				if (uiCards_[current_].isOpened()) {
					time_ = 0.0f;
					openSkippedLimitBreakOverBonus();
				}
				break;
			case State.Get:
				time_ += Time.deltaTime;
				float normalizedTime = cardInfo_.getLoopNormalizedTime();
				// Skip is allowed only while the info loop's normalized time is 0 or less. At 1.0
				// or more the loop has played through and the sequence moves on.
				if (normalizedTime <= 0.0f && InputWaitTime <= time_ && MU3Static.IsTouch) {
					cardInfo_.skip();
				}

				if (1.0f <= normalizedTime) {
					time_ = 0.0f;
					openLimitBreakOverBonus();
				}
				break;
			case State.GetWait:
				time_ += Time.deltaTime;
				// cardInfo_ is null when getCard skipped the info view for a card at its max, so
				// this state then passes straight through.
				if (null == cardInfo_ || true == cardInfo_.isEnd()
					|| (InputWaitTime <= time_ && MU3Static.IsTouch)) {
					Utility.destroyGameObject(ref cardInfo_);
					time_ = 0;
					playAwake();
				}
				break;
			case State.Awake:
				time_ += Time.deltaTime;
				if (InputWaitTime <= time_ && MU3Static.IsTouch) {
					// When skip() returns true, time_ restarts so the next tap needs another 0.1
					// s; this state ends only through onEndAwake.
					if (openFlower_.skip()) {
						time_ = 0;
					}
				}
				break;
			case State.OpenWait:
				time_ += Time.deltaTime;
				if (OpenWaitTime
					<= time_ || (InputWaitTime <= time_ && IsTouch)) {
					time_ = 0.0f;
					open();
				}
				break;
			case State.OpenEnd:
				// Refreshes the header timer each frame while the end button waits.
				MU3Context.Instance.updateTimerState();
				break;
			case State.OutWait:
				// Fires the out trigger once; Out then waits for the out animation of the active
				// layout to end before calling OnEnd, if set.
				animator_.SetTrigger(MU3Static.AnimID_Out);
				state_ = State.Out;
				break;
			case State.Out:
				var state2 = animator_.GetCurrentAnimatorStateInfo(0);
				if (AnimatorState.isEnd(state2, AnimID_Out1, 1.0f) ||
					AnimatorState.isEnd(state2, AnimID_Out5, 1.0f) ||
					AnimatorState.isEnd(state2, AnimID_Out11, 1.0f)) {
					if (null != OnEnd) {
						OnEnd();
					}

					state_ = State.End;
				}
				break;
			}
		}

		/// <summary>
		/// Write-only. True shows the skip button only while EnableSkip holds; false always hides
		/// it.
		/// </summary>
		private bool EnableSkipButton {
			set {
				if (value) {
					buttonSkip_.gameObject.SetActive(EnableSkip);
				} else {
					buttonSkip_.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// True while any unopened card has a rarity index below 4, which are the only cards the
		/// skip button reveals.
		/// </summary>
		private bool EnableSkip {
			get {
				for (int i = 0; i < gachaRollInfo_.NumCards; ++i) {
					int bit = (1 << i);
					int rarityIndex = MU3Static.RarityToIndex[ (int)gachaRollInfo_.getCardLog(i).cardData_.Rarity];
					if (!opened_[bit] && (rarityIndex < 4)) {  // SSRより上（SSR、ULTRA SSR）はスキップしない
						return true;
					}
				}

				return false;
			}
		}

		/// <summary>
		/// Opens the lowest-index unrevealed card and makes it current_; returns false when every
		/// card is revealed.
		/// </summary>
		private bool openNextClosedCard() {
			for (int i = 0; i < gachaRollInfo_.NumCards; ++i) {
				int bit = (1 << i);
				if (!opened_[bit]) {
					opened_[bit] = true;
					current_ = i;
					uiCards_[i].open();
					return true;
				}
			}

			return false;
		}

		private bool hasNextClosedCard() {
			for (int i = 0; i < gachaRollInfo_.NumCards; ++i) {
				int bit = (1 << i);
				if (!opened_[bit]) {
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Moves to the next card. When none is left, it enters OpenEnd, creates the end button,
		/// starts the timeout timer and makes each card clickable for preview.
		/// </summary>
		public void open() {
			EnableSkipButton = false;
			buttonScreen_.gameObject.SetActive(false);
			if (openNextClosedCard()) {
				state_ = State.Open;
			} else {
				state_ = State.OpenEnd;
				button_ = Utility.Instantiate(prefabButton_, transButton_).GetComponent<CommonDialogButton>();
				button_.OnClick = onClickEndButton;
				button_.ButtonType = CommonDialogButton.Type.OK;

				MU3Context.Instance.UIHeader.Timer.start(
					DB.TimerIDEnum.getValue(DB.TimerID.GachaActionEndTimeout),
					onTimeOut, false, true, false);

				for (int i = 0; i < uiCards_.Length; ++i) {
					uiCards_[i].setOnClick(onClickCard);
				}
			}
		}

		private MU3GachaRollInfo.UserCardLog getCardLog(int index) {
			return gachaRollInfo_.getCardLog(index);
		}

		/// <summary>
		/// A card at or over its own-count max skips the info view and goes straight to the limit
		/// bonus; other cards show the card info first.
		/// </summary>
		private void getCard() {
			var log = getCardLog(current_);
			int max = MU3Static.getCardOwnCountMax(log.cardData_.Rarity);
			if (max <= log.prevOwnCount_) {
				openLimitBreakOverBonus();
				return;
			}

			var parent = CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
			cardInfo_ = Utility.Instantiate(prefabCardInfo_, parent.transform).GetComponent<MU3UICardInfo>();
			cardInfo_.initialize(log);
			state_ = State.Get;
		}

		/// <summary>
		/// Reached from getCard for a card at its max, which gets a bonus dialog starting from
		/// money_. When reached from the Get state, this same check already failed in getCard, so
		/// it goes to GetWait.
		/// </summary>
		private void openLimitBreakOverBonus() {
			var userCardLog = getCardLog(current_);
			var rarity = userCardLog.cardData_.Rarity;
			int max = MU3Static.getCardOwnCountMax(rarity);
			if (max <= userCardLog.prevOwnCount_) {
				long bonus = MU3Static.getLimitBreakOverBonus(rarity);
				var parent = CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
				var dialog = Utility.Instantiate(prefabBonusDialog_, parent.transform).GetComponent<MU3UIBonusDialog>();
				dialog.initializeCardLimitBonus(money_, bonus, false, onEndLimitBreakDialog);
				money_ = Utility.addClamped(money_, bonus, (long)DB.GamePointIDEnum.getValue(DB.GamePointID.MaxCurrency));
				state_ = State.Limit;
			} else {
				state_ = State.GetWait;
			}
		}

		private void onEndLimitBreakDialog() {
			state_ = State.GetWait;
		}

		/// <summary>
		/// Sums the limit bonus of every skipped card at its max into one dialog. Example: two
		/// skipped cards at their max add both bonuses; if none is at its max, the total stays 0
		/// and the next card opens directly.
		/// </summary>
		private void openSkippedLimitBreakOverBonus() {
			EnableSkipButton = false;
			buttonScreen_.gameObject.SetActive(false);
			long overBonus = 0L;
			for (int i = 0; i < gachaRollInfo_.NumCards; ++i) {
				int bit = (1 << i);
				if (skipped_[bit]) {
					var userCardLog = getCardLog(i);
					var rarity = userCardLog.cardData_.Rarity;
					int max = MU3Static.getCardOwnCountMax(rarity);
					if (max <= userCardLog.prevOwnCount_) {
						overBonus += MU3Static.getLimitBreakOverBonus(rarity);
					}
				}
			}

			if (overBonus <= 0L) {
				open();
				return;
			}

			var parent = CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
			var dialog = Utility.Instantiate(prefabBonusDialog_, parent.transform).GetComponent<MU3UIBonusDialog>();
			dialog.initializeCardLimitBonus(money_, overBonus, true, onEndSkippedLimitBreakDialog);
			money_ = Utility.addClamped(money_, overBonus, (long)DB.GamePointIDEnum.getValue(DB.GamePointID.MaxCurrency));
			state_ = State.Limit;
		}

		private void onEndSkippedLimitBreakDialog() {
			open();
		}

		/// <summary>
		/// A card that is not IsKaika plays prefabAwake_, and an IsKaika card with IsEnableChoKaika
		/// plays prefabAwakeMore_. Otherwise the sequence moves on at once, waiting in OpenWait if
		/// cards remain or ending through open().
		/// </summary>
		private void playAwake() {
			var log = getCardLog(current_);
			if (!log.IsKaika) {
				var parent = CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
				openFlower_ = Utility.Instantiate(prefabAwake_, parent.transform).GetComponent<MU3UIOpenFlower>();
				openFlower_.initialize(log.cardData_, log.ownCount_, false, false, onEndAwake);
				state_ = State.Awake;
			} else if (log.IsEnableChoKaika) {
				var parent = CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
				openFlower_ = Utility.Instantiate(prefabAwakeMore_, parent.transform).GetComponent<MU3UIOpenFlower>();
				openFlower_.initialize(log.cardData_, log.ownCount_, log.IsChoKaika, log.IsEnableChoKaika, onEndAwake);
				state_ = State.Awake;
			} else {
				EnableSkipButton = true;
				enableTouchScreen();
				if (hasNextClosedCard()) {
					state_ = State.OpenWait;
				} else {
					open();
				}
			}
		}

		private void onEndAwake() {
			time_ = 0.0f;
			openFlower_ = null;
			EnableSkipButton = true;
			enableTouchScreen();
			if (hasNextClosedCard()) {
				state_ = State.OpenWait;
			} else {
				open();
			}
		}

		/// <summary>
		/// The button is disabled before EnableSkip is checked, so when nothing is skippable it
		/// stays disabled.
		/// </summary>
		private void onClickSkipButton(MU3UIButton button) {
			Utility.destroyGameObject(ref touchScreen_);
			button.Enable = false;
			if (!EnableSkip) {
				return;
			}

			// Marks each skippable unopened card as opened and skipped and reveals it without its
			// cut; current_ ends on the highest such index.
			for (int i = 0; i < gachaRollInfo_.NumCards; ++i) {
				int bit = (1 << i);
				int rarityIndex = MU3Static.RarityToIndex[ (int)(getCardLog(i).cardData_.Rarity)];
				if (!opened_[bit] && (rarityIndex < 4)) {  // SSRより上（SSR、ULTRA SSR）はスキップしない
					opened_[bit] = true;
					skipped_[bit] = true;
					current_ = i;
					uiCards_[i].openWithoutCut();
				}
			}

			state_ = State.OpenAll;
		}

		private void onClickFullScreen() {
			isTouchScreen_ = true;
		}

		/// <summary>
		/// Closes any preview and removes card clicks, then pauses the timer and clears its
		/// callback so a later timeout cannot run this again.
		/// </summary>
		private void onClickEndButton(MU3UIButton button) {
			button.Enable = false;
			if (null != cardPreview_) {
				cardPreview_.end(true);
				cardPreview_ = null;
			}

			for (int i = 0; i < uiCards_.Length; ++i) {
				uiCards_[i].removeOnClick();
			}

			var context = CommonContext.Instance;
			var mu3 = MU3Context.Instance;
			// Supply mode uses a new MU3Gacha instead of looking up the rolled gacha.
			var gacha = mu3.IsSupply ? new MU3Gacha() : context.MU3GachaContext.findGacha(gachaRollInfo_.GachaId);
			var timer = mu3.UIHeader.Timer;
			timer.Pause = true;
			timer.OnTimeOut = null;

			state_ = State.Dialog;

			if (mu3.User.GachaRollInfo.FreeGacha) {
				var dialog = MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.Dialog);
				dialog.initialize(MU3Dialog.Type.MultiLineError, TextID.FreePrint, 1, onEndFreeGachaDialog, (float)DB.TimerIDEnum.getValue(DB.TimerID.Error), 2);
			} else {
				int bonus = MU3Static.getGachaBonus(gachaRollInfo_.NumCards);
				var userGacha = mu3.User.getUserGacha(gachaRollInfo_.GachaId, false);
				bool ceilingGacha = gachaRollInfo_.IsCeiling;
				bool selectUsed = (null != userGacha) ? 0 < userGacha.UseSelectPoint : false;
				// Example: a ceiling gacha whose user record has UseSelectPoint 0 and no
				// SelectPrint shows the select point; any other case hides it. The point value is
				// userGacha.SelectPoint only for a ceiling gacha with a user record, otherwise 0.
				bool enableSelect = ceilingGacha && !selectUsed && !gachaRollInfo_.SelectPrint;
				var state = (enableSelect) ? MU3UIGachaSelectPoint.State.Display : MU3UIGachaSelectPoint.State.Hide;
				int point = (ceilingGacha && (null != userGacha)) ? userGacha.SelectPoint : 0;
				var parent = context.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
				var selectPoint = new MU3UIGachaSelectPoint.SelectPoint(state, point, gacha.MaxSelectPoint);
				var dialog = Utility.Instantiate(prefabBonusDialog_, parent.transform).GetComponent<MU3UIBonusDialog>();
				dialog.initializeEcoBonus(gachaRollInfo_.PrevAlmityJewel, bonus, true, onEndEcoBonusDialog, selectPoint, gachaRollInfo_.PrevSelectPoints);

				context.SoundManager.play(SoundManager.Project.MU3, SoundID.MU3.SE_CMN303);
			}
		}

		private void onEndFreeGachaDialog(MU3Dialog dialog, int result) {
			state_ = State.OutWait;
			Utility.destroyGameObject(ref dialog);
		}

		private void onEndEcoBonusDialog() {
			state_ = State.OutWait;
		}

		/// <summary>
		/// When the end timer runs out, it presses the end button as if it were tapped.
		/// </summary>
		private void onTimeOut(CommonTimer timer) {
			button_.playClick();
			onClickEndButton(button_);
		}

		/// <summary>
		/// Finds the card's index by reference. Clicks on cards not in uiCards_ are ignored, as are
		/// clicks while a preview is open, until onFinishCardPreview or the end button clears
		/// cardPreview_.
		/// </summary>
		private void onClickCard(MU3UIGachaCard card) {
			int index = -1;
			for (int i = 0; i < uiCards_.Length; ++i) {
				if (card == uiCards_[i]) {
					index = i;
					break;
				}
			}

			if (index < 0) {
				return;
			}

			if (null != cardPreview_) {
				return;
			}

			var card2 = gachaRollInfo_.getUserCard(index);
			var parent = CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
			cardPreview_ = Utility.Instantiate(prefabCardPreview_, parent.transform).GetComponent<MU3UICardPreview>();
			cardPreview_.initialize(card2.CardData, card2.LocalOwnCount, card2.IsKaika, card2.IsChoKaika,
				onFinishCardPreview);
		}

		private void onFinishCardPreview() {
			cardPreview_ = null;
		}
	}
}
