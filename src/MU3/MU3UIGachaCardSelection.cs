/*
 * Shows the cards from one gacha roll, lets the player choose which to print, then submits that
 * choice. Awake picks one of three prebuilt layouts by roll size, creates the cards and buttons,
 * and starts a countdown. The end button or the timeout opens a confirmation dialog. Confirming
 * moves mode_ through SendPrintPlaylog, SendUserData, an optional EcoBonus dialog and End. Each
 * card left unselected adds 4 to the eco bonus and is booked as printed. OnEnd finally gets the
 * number of selected cards, or -1 after a network error.
 */
using UnityEngine;
using UnityEngine.UI;
using CardMaker.MU3.DB;
using CardMaker.Common;
using CardMaker.Common.Sound;

namespace CardMaker.MU3 {
public class MU3UIGachaCardSelection : MonoBehaviour {
	public enum State {
		Proc,
		SendPrintPlaylog,
		SendUserData,
		EcoBonus,
		End,
		Error,
	}

	[SerializeField] private GameObject prefabSelectionCard_ = null;
	[SerializeField] private GameObject prefabCard_ = null;
	[SerializeField] private GameObject prefabButton_ = null;
	[SerializeField] private GameObject prefabCardPreview_ = null;
	[SerializeField] private GameObject prefabBonusDialog_ = null;
	[SerializeField] private GameObject prefabAllSelectButton_ = null;
	[SerializeField] private GameObject prefabAllEnableButton_ = null;

	[SerializeField] private GameObject rootCard01_ = null;
	[SerializeField] private Transform  transButton01_ = null;
	[SerializeField] private UnityEngine.UI.Image[] card01_ = null;

	[SerializeField] private GameObject rootCard05_ = null;
	[SerializeField] private Transform transButton05_ = null;
	[SerializeField] private Transform transAllSelectButton05_ = null;
	[SerializeField] private Transform transAllDisableButton05_ = null;
	[SerializeField] private UnityEngine.UI.Image[] card05_ = null;

	[SerializeField] private GameObject rootCard11_ = null;
	[SerializeField] private Transform transButton11_ = null;
	[SerializeField] private Transform transAllSelectButton11_ = null;
	[SerializeField] private Transform transAllDisableButton11_ = null;
	[SerializeField] private UnityEngine.UI.Image[] card11_ = null;

	/// <summary>
	/// Called from End_Init with the count of cards kept for printing, or from onClickErrorDialog
	/// with -1.
	/// </summary>
	public System.Action<int> OnEnd {
		get; set;
	}

	/// <summary>
	/// Created last in Awake and stepped in Update; the methods named &lt;State&gt;_Init and
	/// &lt;State&gt;_Proc belong to the matching State values.
	/// </summary>
	private Common.Mode<MU3UIGachaCardSelection, State> mode_;

	private MU3GachaRollInfo gachaRollInfo_;
	private MU3UIGachaSelectionCard[] uiCards_;
	private MU3UICard.CardData[] cardData_;
	private Common.MU3UIButton button_;
	private Common.MU3UIButton allSelectButton_;
	private Common.MU3UIButton allEnableButton_;

	private MU3UICardPreview cardPreview_;
	private MU3Dialog dialog_;
	private Packet packet_;
	/// <summary>
	/// Balance shown as the starting value in the eco bonus dialog; it already includes the
	/// roll-size bonus and is clamped to MaxAlmighty.
	/// </summary>
	private int prevAlmity_;
	/// <summary>
	/// 4 per unselected card; zero makes openEcoBonusDialog skip the dialog and go straight to End.
	/// </summary>
	private int addAlmity_;
	private int coutPrint_;
	/// <summary>
	/// Handle of the confirmation voice, kept so stopVoice can end it when the dialog closes;
	/// Invalid when nothing is tracked.
	/// </summary>
	private Common.Sound.HandleInfo seHandle_ = Common.Sound.HandleInfo.Invalid; 

	// Awake is called when the script instance is being loaded.
	private void Awake() {
		Common.Utility.disableImageComponent(transButton05_);
		var cc = MU3Context.Instance;
		gachaRollInfo_ = cc.User.GachaRollInfo;
		uiCards_ = new MU3UIGachaSelectionCard[gachaRollInfo_.NumCards];
		cardData_ = new MU3UICard.CardData[gachaRollInfo_.NumCards];

		Image[] images = null;
		Transform transButton;
		Transform transAllSelectButton = null;
		Transform transAllDisableButton = null;
		bool useAlSeBt = false;
		TimerID timerId;
		
		// Up to GachaRollCounts[0] cards use the 01 layout with no bulk buttons, up to
		// GachaRollCounts[1] the 05 layout, and anything larger the 11 layout; the two unused
		// roots are hidden and each branch picks its own timer ID.
		if (gachaRollInfo_.NumCards <= MU3Static.GachaRollCounts[0]) {
			images = card01_;
			transButton = transButton01_;
			rootCard05_.SetActive(false);
			rootCard11_.SetActive(false);
			timerId = TimerID.GachaResult01;
		} else if (gachaRollInfo_.NumCards <= MU3Static.GachaRollCounts[1]) {
			images = card05_;
			transButton = transButton05_;
			transAllSelectButton = transAllSelectButton05_;
			transAllDisableButton = transAllDisableButton05_;
			rootCard01_.SetActive(false);
			rootCard11_.SetActive(false);
			timerId = TimerID.GachaResult05;
			useAlSeBt = true;
		} else {
			images = card11_;
			transButton = transButton11_;
			transAllSelectButton = transAllSelectButton11_;
			transAllDisableButton = transAllDisableButton11_;
			rootCard01_.SetActive(false);
			rootCard05_.SetActive(false);
			timerId = TimerID.GachaResult11;
			useAlSeBt = true;
		}
		
		Common.Utility.disableComponents(images);
		Common.Utility.disableImageComponent(transButton);

		// Each card goes under the placeholder image with the same index, so the chosen images
		// array needs at least NumCards entries.
		for (var i = 0; i < gachaRollInfo_.NumCards; i++) {
			uiCards_[i] = Common.Utility.Instantiate<MU3UIGachaSelectionCard>(prefabSelectionCard_, images[i].transform);
			int cardID = gachaRollInfo_.getGachaCard(i).cardId_;
			bool isEnableSaveDescription = gachaRollInfo_.IsFirstTimeKaika(cardID);
			uiCards_[i].initialize(gachaRollInfo_.getUserCard(i), onClickCard, true, isEnableSaveDescription);
		}

		// When this countdown runs out, onTimeOut forces the confirmation even if the player never
		// presses the end button.
		cc.UIHeader.Timer.start(TimerIDEnum.getValue(timerId), onTimeOut);
		button_ = Common.Utility.Instantiate<Common.MU3UIButton>(prefabButton_, transButton);
		button_.OnClick = onClickEndButton;

		// Bulk buttons exist only in the 05 and 11 layouts; in the 01 layout they stay null, which
		// is why enableUI and clear check them.
		if(useAlSeBt == true) {
			allSelectButton_ = Common.Utility.Instantiate<Common.MU3UIButton>(prefabAllSelectButton_, transAllSelectButton);
			allSelectButton_.OnClick = onClickAllSelectButton;
			allSelectButton_.gameObject.GetComponentInChildren<Common.MU3UIImageChanger>().patternNumber = 0;

			allEnableButton_ = Common.Utility.Instantiate<Common.MU3UIButton>(prefabAllEnableButton_, transAllDisableButton);
			allEnableButton_.OnClick = onClickAllDisableButton;
			allEnableButton_.gameObject.GetComponentInChildren<Common.MU3UIImageChanger>().patternNumber = 1;
		}

		mode_ = new Common.Mode<MU3UIGachaCardSelection, State>(this);
	}

	// Start is called before the first frame update
	private void Start() {
		Common.ContextBase<Common.CommonContext>.Instance.SoundManager.play(
				Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.MU3_009_M, 1.0f, false, Priority.SE);
	}

	// Update is called once per frame
	private void Update() {
		mode_.update();
		// The header timer state is refreshed only while the player is still choosing, not during
		// sending or dialogs.
		if (mode_.get() == (int)State.Proc) {
			var cc = MU3Context.Instance;
			cc.updateTimerState();
		}
	}

	private void SendPrintPlaylog_Init() {
		closeDialog();
		closeCardPreview();

		var context = MU3Context.Instance;
		context.UIHeader.Timer.State = 0;
		gachaRollInfo_.NumPrints = 0;
		gachaRollInfo_.NumReserved = 0;
		int numNotPrinted = 0;
		int numLackOfNotPrinted = 0;
		// reserve is true for every index except 10, the eleventh card, and false for all cards
		// when IsSupply. Example: 11 cards, not supply, cards 3 and 10 off gives NumPrints 9,
		// numLackOfNotPrinted 1 and numNotPrinted 1.
		for (int i = 0; i < uiCards_.Length; i++) {
			bool reserve = 10 != i;
			if (context.IsSupply) {
				reserve = false;
			}
			if (uiCards_[i].IsOn) {
				gachaRollInfo_.setPrintCard(i, reserve);
				gachaRollInfo_.NumPrints++;
			} else {
				if (reserve) {
					numLackOfNotPrinted++;
				} else {
					numNotPrinted++;
				}
			}
		}

		// Set request count
		context.PrintQueue.PrintRequestCount = gachaRollInfo_.NumPrints;

		var user = context.User;
		bool isSupply = context.IsSupply;
		if (0 < numNotPrinted) {
			user.logEcoBonus(false, 0, (uint)numNotPrinted, isSupply);
		}

		if (0 < numLackOfNotPrinted) {
			user.logEcoBonus(true, numLackOfNotPrinted, (uint)numLackOfNotPrinted, isSupply);
		}

		// エコボーナス計算.
		int addAlmity = 0;
		coutPrint_ = 0;
		// Each unselected card adds 4 and is booked as printed: printed counts rise by 1 and
		// printable counts fall by 1, both overall and local. Example: 5 cards with 2 unselected
		// give addAlmity 8 and coutPrint_ 3.
		for (int i = 0; i < uiCards_.Length; i++) {
			if (!uiCards_[i].IsOn) {
				addAlmity += 4;
				var card = gachaRollInfo_.getUserCard(i);
				user.Data.fixEcoBonusAlmity(card.ID);
				card.addPrintedCount(1);
				card.addLocalPrintedCount(1);
				card.subPrintableCount(1);
				card.subLocalPrintableCount(1);
			} else {
				coutPrint_++;
			}
		}

		prevAlmity_ = gachaRollInfo_.PrevAlmityJewel;
		// Adds the bonus for this roll size from getGachaBonus(NumCards) to the previous jewel
		// count, clamped at the MaxAlmighty game point limit.
		prevAlmity_ = Common.Utility.addClamped(
				prevAlmity_, MU3Static.getGachaBonus(gachaRollInfo_.NumCards), GamePointIDEnum.getValue(GamePointID.MaxAlmighty));

		addAlmity_ = addAlmity;

		// Proc.
		packet_ = new PacketUpsertUserPrintPlaylog(user, 2, numNotPrinted + numLackOfNotPrinted);
	}

	private void SendPrintPlaylog_Proc()
	{
		// Polled once per frame; any result other than Done or Error leaves the mode unchanged, so
		// the request keeps running.
		switch (packet_.proc())
		{
		case PacketBase.State.Done:
			packet_ = null;
			mode_.set(State.SendUserData);
			break;
		case PacketBase.State.Error:
			packet_ = null;
			mode_.set(State.Error);
			break;
		}
	}

	private void SendUserData_Init() {
		var user = MU3Context.Instance.User;
		packet_ = new PacketUpsertUserAll(user);
	}

	private void SendUserData_Proc() {
		switch (packet_.proc()) {
		case PacketBase.State.Done:
			packet_ = null;
			// Moves to EcoBonus if a bonus dialog opens, otherwise straight to End through
			// onEndEcoBonusDialog.
			openEcoBonusDialog();
			break;
		case PacketBase.State.Error:
			packet_ = null;
			mode_.set(State.Error);
			break;
		}
	}

	private void End_Init() {
		// Callbacks are detached before OnEnd runs, so no button or card input reaches this object
		// after the result is reported.
		clear();

		var cc = MU3Context.Instance;
		var printQueue = cc.PrintQueue;
		cc.SelectedCard = null;

		if (null != OnEnd) {
			OnEnd(coutPrint_);
		}
	}

	private void Error_Init() {
		var cc = MU3Context.Instance;
		// Kept in dialog_ so onClickErrorDialog can end it through closeDialog.
		dialog_ = cc.createNetworkErrorDialog(onClickErrorDialog);
	}

	private MU3GachaRollInfo.UserCardLog getCardLog(int index) {
		return gachaRollInfo_.getCardLog(index);
	}

	private void enableUI(bool enable) {
		button_.Enable = enable;
		if (allSelectButton_ != null) {
			allSelectButton_.Enable = enable;
		}
		if (allEnableButton_ != null) {
			allEnableButton_.Enable = enable;
		}
		for (var i = 0; i < uiCards_.Length; i++) {
			uiCards_[i].Enable = enable;
		}
	}

	private void clear() {
		button_.OnClick = null;
		if (allSelectButton_ != null) {
			allSelectButton_.OnClick = null;
		}
		if (allEnableButton_ != null) {
			allEnableButton_.OnClick = null;
		}
		for (var i = 0; i < uiCards_.Length; i++) {
			uiCards_[i].clear();
		}
	}

	private void openGachaPrintDialog(int time, int numButtons) {
		int bonusAlmity = 0;
		int numPrints = 0;
		for (var i = 0; i < uiCards_.Length; i++) {
			if (uiCards_[i].IsOn) {
				// Selected cards are packed to the front of cardData_ in roll order; numPrints
				// tells the dialog how many entries are valid.
				cardData_[numPrints].cardId_ = getCardLog(i).cardId_;
				cardData_[numPrints].userCard_ = gachaRollInfo_.getUserCard(i);
				numPrints++;
			} else {
				// Same 4-per-unselected figure that SendPrintPlaylog_Init later awards, shown here
				// as a preview before confirming.
				bonusAlmity += 4;
			}
		}

		var cc = MU3Context.Instance;
		dialog_ = cc.createDialog(CommonStatic.CanvasLayer.Dialog);
		dialog_.initializeGachaPrintDialog(prefabCard_, cardData_, numPrints, numButtons,
				bonusAlmity, onEndGachaPrintDialog, time);

		// The voice plays only with the two-button dialog from the end button, not the one-button
		// dialog from the timeout.
		if (2 <= numButtons) {
			playVoice();
		}
	}

	private void openEcoBonusDialog() {
		if (0 < addAlmity_) {
			var cc = Common.ContextBase<Common.CommonContext>.Instance;
			var canvas = cc.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
			var bonusUI = Common.Utility.Instantiate<MU3UIBonusDialog>(prefabBonusDialog_, canvas.transform)
				.GetComponent<MU3UIBonusDialog>();
			bonusUI.initializeEcoBonus(prevAlmity_, addAlmity_, false, onEndEcoBonusDialog);
			cc.SoundManager.play(CardMaker.Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.MU3_026_M, 1.0f, false, Priority.SE);
			mode_.set(State.EcoBonus);
		} else {
			onEndEcoBonusDialog();
		}
	}

	private void onClickCard(MU3UICard.CardData cardData) {
		// Only one preview at a time; the reference is cleared by onEndCardPreview when the
		// preview ends itself, or by closeCardPreview.
		if (null != cardPreview_) {
			return;
		}

		var cc = Common.ContextBase<Common.CommonContext>.Instance;
		var canvas = cc.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
		cardPreview_ = Common.Utility.Instantiate<MU3UICardPreview>(prefabCardPreview_, canvas.transform);

		var card = cardData.userCard_;
		cardPreview_.initialize(card.CardData, card.LocalOwnCount, card.IsKaika, card.IsChoKaika, onEndCardPreview);
	}

	private void onClickAllSelectButton(Common.MU3UIButton button) {
		for (int i = 0; i < uiCards_.Length; i++) {
			uiCards_[i].IsOn = true;
		}
	}

	private void onClickAllDisableButton(Common.MU3UIButton button) {
		for (int i = 0; i < uiCards_.Length; i++) {
			uiCards_[i].IsOn = false;
		}
	}

	private void onClickEndButton(Common.MU3UIButton button) {
		// The button disables itself at once to block repeated presses; choosing 1 in the dialog
		// turns it back on through enableUI(true).
		button.Enable = false;
		closeCardPreview();
		enableUI(false);
		openGachaPrintDialog(-1, 2);
	}

	/// <summary>
	/// First expiry acts like the end button but opens a one-button dialog and restarts the timer
	/// with GachaResultTimeout. If that runs out too while the dialog is open, it confirms as
	/// choice 0, which starts printing.
	/// </summary>
	private void onTimeOut(Common.CommonTimer timer) {
		var cc = MU3Context.Instance;
		var header = cc.UIHeader;

		header.Timer.Pause = true;
		// Cleared first so the old callback cannot fire again; the restart below passes onTimeOut
		// back in for the second expiry.
		header.Timer.OnTimeOut = null;
		closeCardPreview();
		enableUI(false);
		if (null != dialog_) {
			dialog_.playOkClick();
			onEndGachaPrintDialog(null, 0);
		} else {
			button_.playClick();
			int time = TimerIDEnum.getValue(TimerID.GachaResultTimeout);
			header.Timer.start(time, onTimeOut, false, false, false);
			openGachaPrintDialog(time, 1);
		}
	}

	private void closeCardPreview() {
		if (null != cardPreview_) {
			cardPreview_.end();
			cardPreview_ = null;
		}
	}

	private void onEndCardPreview() {
		cardPreview_ = null;
	}

	private void closeDialog() {
		if (null != dialog_) {
			dialog_.end();
			dialog_ = null;
		}
	}

	private void onEndGachaPrintDialog(MU3Dialog dialog, int selected) {
		closeDialog();
		stopVoice();

		// 0 confirms printing and freezes the timer before leaving Proc; 1 returns to the
		// selection with all controls re-enabled; any other value only closes the dialog.
		switch (selected) {
		case 0:
			var cc = MU3Context.Instance;
			var header = cc.UIHeader;

			header.Timer.Pause = true;
			header.Timer.OnTimeOut = null;
			
			mode_.set(State.SendPrintPlaylog);
			break;
		case 1:
			enableUI(true);
			break;
		}
	}

	private void onEndEcoBonusDialog() {
		mode_.set(State.End);
	}

	private void onClickErrorDialog(MU3Dialog dialog, int selected) {
		closeDialog();
		if (null != OnEnd) {
			OnEnd(-1);
		}
	}

	private void playVoice() {
		// Any earlier voice is stopped first so only one handle is ever tracked in seHandle_.
		stopVoice();
		seHandle_ = Common.ContextBase<Common.CommonContext>.Instance.SoundManager.play(
				Common.Sound.SoundManager.Project.MU3, (int)SoundID.MU3.MU3_0021_M, 1.0f, false, Priority.SE);
	}

	private void stopVoice() {
		if (seHandle_.IsValid) {
			Common.ContextBase<Common.CommonContext>.Instance.SoundManager.stop(seHandle_);
			seHandle_ = Common.Sound.HandleInfo.Invalid;
		}
	}

} // class MU3UIGachaCardSelection

} // namespace CardMaker.MU3
