/*
 * Drives the screen where the player picks which cards from a gacha roll to print. Start builds
 * one slot per drawn card for a one-card or five-card layout, with every checkbox on, then a state
 * machine runs In, then BoostUp (the booster gauge animation), then Select, where the timer runs
 * and the UI is live. Pressing print, or letting the timer run out, opens a confirm dialog;
 * confirming marks checked cards as printed and unchecked ones as eco bonus, sends a cancel packet
 * for unprinted cards, waits for the print queue to accept, starts printing and loads the home
 * scene before unloading this one. canMovePrintSequence_ is shared by the network error handler,
 * destroy and the confirm callback, and blocks the commit once either of the first two has run.
 */
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Linq;
using TMPro;


using CardMaker;
using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.CHU.DB;
using Scene = CardMaker.Common.Scenes.Scene;


namespace CardMaker.CHU
{
	//封入プリ（CHSではプランA）
	public class Scene_CHUGachaSelectPrint : MonoBehaviour
	{
		/// <summary>
		/// Prefabs cloned under layout anchors in initObject: the card frame and card face per
		/// slot, plus the print button, the new badge and the booster gauge; the preview prefab is
		/// cloned on each card tap.
		/// </summary>
		[SerializeField]
		private GameObject prefabGPrintCard_;
		[SerializeField]
		private GameObject prefabCard_;
		[SerializeField]
		private GameObject prefabGPrintButton_;
		[SerializeField]
		private GameObject prefabCardPreview_;
		[SerializeField]
		private GameObject prefabNew_;
		[SerializeField]
		private GameObject prefabExBooster_;

		/// <summary>
		/// Layout roots for the one-card and five-card rolls. initObject shows only the one
		/// matching the roll, and sizes cardInfo_ from the matching anchor array, so each array
		/// must hold one anchor per card shown.
		/// </summary>
		[SerializeField]
		private Transform transContents01_;
		[SerializeField]
		private Transform transContents05_;
		[SerializeField]
		private Transform[] transContents01Cards_;
		[SerializeField]
		private Transform[] transContents05Cards_;
		/// <summary>
		/// Index 0 anchors the booster gauge for the one-card layout and index 1 for the five-card
		/// layout.
		/// </summary>
		[SerializeField]
		private Transform[] transExBoosters_;

		/// <summary>
		/// Anchors for the check-all and uncheck-all buttons, which are created only for five-card
		/// rolls.
		/// </summary>
		[SerializeField]
		private Transform transCheckButtonAllOff_;
		[SerializeField]
		private Transform transCheckButtonAllOn_;
		[SerializeField]
		private Animator animatorInfo_;
		[SerializeField]
		private Canvas canvas_;
		[SerializeField]
		private GameObject prefabPrintReqCtrl_;
		[SerializeField]
		private GameObject prefabCheckButtonAll_;

		/// <summary>
		/// One entry per card slot in slot order; the index matches the roll's card log index used
		/// by getCardLog and setPrintCard.
		/// </summary>
		private CardInfo[] cardInfo_;
		private MU3UIButton printButton_;
		private CHUDialog dialog_;
		/// <summary>
		/// Holds the pending cancel packet while in NoPrintLog; null means there is nothing left to
		/// send.
		/// </summary>
		private Packet packet_;
		/// <summary>
		/// Set while a card preview is open; the preview's close callback clears it.
		/// </summary>
		private GameObject previewDialog_;

		private Mode<Scene_CHUGachaSelectPrint, Scene_CHUGachaSelectPrint.State> mode_;
		private CHUUIExBooster exBooster_;
		/// <summary>
		/// isEndGaugeUp_ is set by the gauge animation callback; isOutAnimationStart_ makes
		/// BoostUp_Proc fire the BoostOut trigger only once.
		/// </summary>
		private bool isEndGaugeUp_;
		private bool isOutAnimationStart_;

		private CHUPrintReqCtrl printReqCtrl_;

		//プリント送信系の処理に進んで良いかどうか
		//送受信バッファが空くのを待つためときどき判定する
		private bool canMovePrintSequence_;

		/// <summary>
		/// Stay null on one-card rolls; enableUI checks for that.
		/// </summary>
		private MU3UIButton allCheckBoxSetOnButton_;
		private MU3UIButton allCheckBoxSetOffButton_;

		/// <summary>
		/// The mode is set to In before the objects exist. enableUI must follow initObject, because
		/// it dereferences printButton_, which initObject creates. The UI stays disabled until
		/// Select_Init.
		/// </summary>
		private void Start()
		{
			mode_ = new Mode<Scene_CHUGachaSelectPrint, State>(this);
			mode_.set(State.In);

			CommonContext commonContext = CommonContext.Instance;
			ContextUI ui = commonContext.ContextUI;

			CHUContext context = CHUContext.Instance;

			//最前面のカメラにinjectする
			canvas_.worldCamera = ui.MainCamera;

			CHUUIHeader header = context.UIHeader;
			header.DispGameOver = false;		//ゲームオーバーダイアログを表示しない
			header.ShowUserData = false;		//ユーザー情報を表示しない
			header.ShowLogoFastHide = false;	//ロゴを最初から隠さない
			header.Timer.State = CHUStatic.TimerState.Hidden;	//タイマーは表示してない

			CHUUIFooter footer = context.UIFooter;
			//グッドちゃんを常時動かさない
			footer.end();

			initObject();

			enableUI(false);

			GameObject printReqCtrlObj = Utility.Instantiate(prefabPrintReqCtrl_, gameObject.transform);
			printReqCtrl_ = printReqCtrlObj.GetComponent<CHUPrintReqCtrl>();

			canMovePrintSequence_ = true;
		}

		private void Update()
		{
			// The header timer is refreshed only while the player is choosing.
			mode_.update();
			if (mode_.get() == State.Select)
			{
				CHUContext context = CHUContext.Instance;
				context.updateTimerState();
			}

		}

		//オブジェクトを配置
		private void initObject()
		{
			CHUContext context = CHUContext.Instance;

			CHUGachaRollInfo rollInfo = context.User.GachaRollInfo;

			Transform[] transCards = null;
			Transform targetTransContents = null;
			transContents01_.gameObject.SetActive(false);
			transContents05_.gameObject.SetActive(false);
			// Any roll count other than one or five falls back to the one-card layout.
			switch (rollInfo.getGachaRollCountType())
			{
				case CHUStatic.GachaRollCount.Roll1:
					transContents01_.gameObject.SetActive(true);
					targetTransContents = transContents01_;
					transCards = transContents01Cards_;
					break;
				case CHUStatic.GachaRollCount.Roll5:
					transContents05_.gameObject.SetActive(true);
					targetTransContents = transContents05_;
					transCards = transContents05Cards_;
					break;
				default:
					targetTransContents = transContents01_;
					transCards = transContents01Cards_;
					break;
			}
			// Also activates the fallback layout, which the default case leaves hidden.
			targetTransContents.gameObject.SetActive(true);

			//アイコンオブジェクト初期化
			cardInfo_ = new CardInfo[transCards.Length];

			// Each slot reads card log i, starts checked (the In1 trigger matches isCheckBoxOn_ =
			// true), and gets two handlers: the checkbox toggles selection and a button on the
			// whole card opens the preview.
			for (int i = 0; i < transCards.Length; i++)
			{
				CHUGachaRollInfo.RollCardLog cardLog = rollInfo.getCardLog(i);
				cardInfo_[i] = new CardInfo();
				Utility.disableImageComponent(transCards[i]);
				cardInfo_[i].objWhole_ = Utility.Instantiate(prefabGPrintCard_, transCards[i]);

				Transform cardTrans = Utility.findChildRecursive(transCards[i], "SWH_CCH_Card");
				Utility.disableImageComponent(cardTrans);
				cardInfo_[i].card_ = Utility.Instantiate(prefabCard_, cardTrans).GetComponent<UI_CCH_CardData_00>();
				cardInfo_[i].cardId_ = cardLog.CardId;
				cardInfo_[i].updateCard();

				cardInfo_[i].checkBox_ = Utility.findChildRecursive(cardInfo_[i].objWhole_.transform, "Bt_Print_Base").GetComponent<Button>();
				cardInfo_[i].animatorCheckBox_ = cardInfo_[i].objWhole_.gameObject.GetComponentInChildren<Animator>(true);
				cardInfo_[i].animatorCheckBox_.SetTrigger(CHUStatic.AnimID_In1);
				cardInfo_[i].isCheckBoxOn_ = true;
				// The closure captures the Button, and onClickCheckBox maps it back to a slot
				// index.
				Button target = cardInfo_[i].checkBox_;
				cardInfo_[i].checkBox_.onClick.AddListener(() => onClickCheckBox(target));

				cardInfo_[i].button_ = cardInfo_[i].objWhole_.AddComponent<Button>();
				// The loop index is copied so that each closure keeps its own slot number rather
				// than the final value of i.
				int idx = i;
				cardInfo_[i].button_.onClick.AddListener(() => onClickCard(idx));

				CHUStatic.CardIcon ci = context.getCardIconByIndex(rollInfo, i);
				setIcon(ci, cardInfo_[i].objWhole_.transform);
			}

			//EXブースター
			Transform transBoost = transExBoosters_[0];
			switch (rollInfo.getGachaRollCountType())
			{
				case CHUStatic.GachaRollCount.Roll1:
					transBoost = transExBoosters_[0];
					break;
				case CHUStatic.GachaRollCount.Roll5:
					transBoost = transExBoosters_[1];
					break;
				default:
					transBoost = transExBoosters_[0];
					break;
			}
			GameObject objBoost = Utility.Instantiate(prefabExBooster_, transBoost);
			exBooster_ = objBoost.GetComponentInChildren<CHUUIExBooster>();
			int needCnt = getBoostNeedCnt(rollInfo.GachaId);
			// The gauge first shows the pre-roll value PrevExBoost; In_Init or BoostUp later moves
			// it to AfterExBoost.
			exBooster_.set(needCnt, rollInfo.PrevExBoost, false);

			//同キャラポイント数
			StringBuilder sb = CommonContext.Instance.StringBuilder;
			TextMeshProUGUI txtSameChar = Utility.findChildRecursive<TextMeshProUGUI>(targetTransContents, "TXTPro_SameChara");
			TextMeshProUGUI sameChara = txtSameChar as TextMeshProUGUI;
			sameChara.text = 1.ToString();

			TextMeshProUGUI notPrintText = Utility.findChildRecursive<TextMeshProUGUI>(targetTransContents, "TXTPro_NotPrint");
			TextMeshProUGUI orgNotPrint = notPrintText as TextMeshProUGUI;
			orgNotPrint.text = 4.ToString();

			Transform printButtonParent = Utility.findChildRecursive(targetTransContents, "SWH_Bt");
			Utility.disableImageComponent(printButtonParent);
			// The print button and its handler exist for both layouts, so later code may use
			// printButton_ without a null check.
			printButton_ = Utility.Instantiate(prefabGPrintButton_, printButtonParent).GetComponent<MU3UIButton>();
			printButton_.Enable = true;
			printButton_.OnClick = onClickPrint;

			if (rollInfo.getGachaRollCountType() == CHUStatic.GachaRollCount.Roll5)
			{
				Utility.disableImageComponent(transCheckButtonAllOn_);
				allCheckBoxSetOnButton_ = Utility.Instantiate(prefabCheckButtonAll_, transCheckButtonAllOn_).GetComponentInChildren<MU3UIButton>();
				allCheckBoxSetOnButton_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 0;
				allCheckBoxSetOnButton_.OnClick = onClickAllCheckOn;

				Utility.disableImageComponent(transCheckButtonAllOff_);
				allCheckBoxSetOffButton_ = Utility.Instantiate(prefabCheckButtonAll_, transCheckButtonAllOff_).GetComponentInChildren<MU3UIButton>();
				allCheckBoxSetOffButton_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 1;
				allCheckBoxSetOffButton_.OnClick = onClickAllCheckOff;
			}
		}

		//アイコン設定
		private void setIcon(CHUStatic.CardIcon iconType, Transform transCard)
		{
			// A New icon instantiates the badge inside SWH_New_big, and any other type hides it.
			// Printed selects image pattern 1 and Get selects pattern 0; any other type hides
			// PAT_Icon. A child that is not found is skipped.
			Transform transNew = Utility.findChildRecursive(transCard, "SWH_New_big");
			if (transNew != null)
			{
				if (iconType == CHUStatic.CardIcon.New)
				{
					Utility.disableImageComponent(transNew);
					Utility.Instantiate(prefabNew_, transNew);
				}
				else
				{
					transNew.gameObject.SetActive(false);
				}
			}
			Transform IconOri = Utility.findChildRecursive(transCard, "PAT_Icon");
			if (IconOri != null)
			{
				if (iconType == CHUStatic.CardIcon.Printed)
				{
					IconOri.gameObject.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 1;
				}
				else if (iconType == CHUStatic.CardIcon.Get)
				{
					IconOri.gameObject.GetComponentInChildren<MU3UIImageChanger>().patternNumber = 0;
				}
				else
				{
					IconOri.gameObject.SetActive(false);
				}
			}
		}

		//プリントボタン
		private void onClickPrint(MU3UIButton button)
		{
			//タイムオーバー直前だったらボタン押せない
			if (CHUContext.Instance.UIHeader.Timer.Counter <= -0.99f)
			{
				return;
			}

			enableUI(false);
			makePrintConfirmDialog(false);
		}

		//プリント実行確認ダイアログを作る
		private void makePrintConfirmDialog(bool isTimeout)
		{
			// Any open dialog or preview is closed first. The timeout is redirected so that, while
			// the dialog is up, expiry confirms it automatically.
			enableUI(false);
			endDialog();

			CHUContext context = CHUContext.Instance;
			CHUUser user = context.User;

			CHUUIHeader header = context.UIHeader;
			header.Timer.OnTimeOut = onTimeOutGachaSelectPrintDialog;

			// Checked card ids in slot order. For example, with five slots and three checked,
			// nonPrintNum is 2, and that is passed to getSoulNumForDispIfNoPrint for the total,
			// while dispEcoBonus shows PrevSoul.
			int[] selectedCardIdList = cardInfo_.Where(a => a.isCheckBoxOn_ == true).Select(a => a.cardId_).ToArray();
			int dispEcoBonus = user.GachaRollInfo.PrevSoul;

			int nonPrintNum = cardInfo_.Length - selectedCardIdList.Length;
			int totalEcoBonus = user.getSoulNumForDispIfNoPrint(nonPrintNum);

			// With no card checked, the no-print variant of the dialog is shown, but the callback
			// is the same.
			dialog_ = CHUContext.createCHUDialog(CommonStatic.CanvasLayer.Dialog);

			if (0 < selectedCardIdList.Length)
			{
				//1枚以上選んでいたら表示する内容
				dialog_.initializeCardPrint(selectedCardIdList, isTimeout, true,
					dispEcoBonus, totalEcoBonus, printConfirmDialogCallBack, -1);
			}
			else
			{
				//1枚も選んでいなかったら表示する内容
				dialog_.initializeNoCardPrint(isTimeout, true,
					dispEcoBonus, totalEcoBonus, printConfirmDialogCallBack, -1);
			}
		}

		//プリント実行確認ダイアログを選んだ時の処理
		private void printConfirmDialogCallBack(CHUDialog dialog, int selected)
		{
			CHUContext context = CHUContext.Instance;

			CHUUIHeader header = context.UIHeader;
			//プリントに進めないのでタイマーのコールバックを戻す
			if (canMovePrintSequence_ == false)
			{
				header.Timer.OnTimeOut = onTimeOutGachaSelectPrint;
				return;
			}
			// Choice 0 commits and choice 1 returns to selection; other values change nothing.
			// destroy runs before NoPrintLog so the paused timer and the detached callbacks cannot
			// fire while the packet is sent.
			switch (selected)
			{
				case 0:		//印刷する
					enableUI(false);			//カードを触れなくする
					endDialog();				//プリント実行確認ダイアログを消す
					destroy();					//全体の遷移を中止して終了する準備をする
					mode_.set(State.NoPrintLog);	//NoPrintLogのInit処理へ
					break;
				case 1:		//印刷しない（戻る）
					header.Timer.OnTimeOut = onTimeOutGachaSelectPrint;
					enableUI(true);			//カードを触れる
					break;
			}
		}

		//カードタップ時の処理
		private void onClickCard(int index)
		{
			CommonContext commonContext = CommonContext.Instance;
			//カード大画像ダイアログ
			Canvas canvas = commonContext.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog, true);
			previewDialog_ = Utility.Instantiate(prefabCardPreview_, canvas.transform);
			previewDialog_.GetComponent<CHUUICardPreview>().initializeCard(cardInfo_[index].cardId_, closePreviewDialog);
		}

		//カード詳細画像を消す
		private void closePreviewDialog()
		{
			previewDialog_ = null;
		}

		//チェックボタンタップ時の処理
		private void onClickCheckBox(Button button)
		{
			int index = -1;
			// A linear search over the slots; a button that belongs to no slot is ignored, with no
			// sound played.
			for (int i = 0; i < cardInfo_.Length; i++)
			{
				if (cardInfo_[i].checkBox_ == button)
				{
					index = i;
				}
			}
			if (index < 0)
			{
				return;
			}

			CommonContext commonContext = CommonContext.Instance;
			commonContext.SoundManager.play(SoundManager.Project.MU3, (int)CHUStatic.SoundEffect_Cmn.CheckBox, 1.0f, false, Priority.SE);
			// The flag and the animation trigger are flipped together, so the visual state always
			// matches isCheckBoxOn_.
			if (cardInfo_[index].isCheckBoxOn_ == true)
			{
				cardInfo_[index].isCheckBoxOn_ = false;
				cardInfo_[index].animatorCheckBox_.SetTrigger(CHUStatic.AnimID_In0);
			}
			else
			{
				cardInfo_[index].isCheckBoxOn_ = true;
				cardInfo_[index].animatorCheckBox_.SetTrigger(CHUStatic.AnimID_In1);
			}
		}

		private void onClickAllCheckOn(MU3UIButton button)
		{
			onClickAllCheckSub(true);
		}

		private void onClickAllCheckOff(MU3UIButton button)
		{
			onClickAllCheckSub(false);
		}

		private void onClickAllCheckSub(bool toOn)
		{
			for (int i = 0; i < cardInfo_.Length; ++i)
			{
				// Only slots whose state actually changes get a trigger, so boxes already in the
				// target state do not replay their animation.
				if (cardInfo_[i].isCheckBoxOn_ != toOn)
				{
					cardInfo_[i].isCheckBoxOn_ = toOn;
					if (toOn)
					{
						cardInfo_[i].animatorCheckBox_.SetTrigger(CHUStatic.AnimID_In1);
					}
					else
					{
						cardInfo_[i].animatorCheckBox_.SetTrigger(CHUStatic.AnimID_In0);
					}
				}
			}

		}

		//In////////////////////////////////////////////////////////////////////////
		private void In_Init()
		{
			CHUContext context = CHUContext.Instance;
			context.playBGM(2);
			CHUGachaRollInfo rollInfo = context.User.GachaRollInfo;
			// When AfterExBoost is below PrevExBoost, the gauge is set straight to the new value
			// and the state jumps to Select, skipping BoostUp. For example, Prev 7 and After 2
			// show 2 at once, while Prev 3 and After 5 stay in In and wait for In_Proc.
			if (rollInfo.AfterExBoost < rollInfo.PrevExBoost)
			{
				animatorInfo_.SetTrigger(CHUStatic.AnimID_Loop);
				int needCnt = getBoostNeedCnt(rollInfo.GachaId);
				exBooster_.set(needCnt, rollInfo.AfterExBoost, false);
				mode_.set(State.Select);
			}
		}

		private void In_Proc()
		{
			// Polled each frame until the animator reaches EXBoost_loop. The print queue callbacks
			// are registered here, and destroy removes them.
			if (animatorInfo_.GetCurrentAnimatorStateInfo(0).shortNameHash == Animator.StringToHash("EXBoost_loop"))
			{
				//ガチャアニメの後に増減分の処理を行う
				CHUUIHeader header = CHUContext.Instance.UIHeader;
				CHUPrintQueue printQueue = header.PrintQueue;
				printQueue.addOnStateChanged(onPrintStateChanged);
				printQueue.addOnNetworkError(onNetworkError);
				mode_.set(State.BoostUp);				//ゲージ増減の処理へ
			}
		}

		private void onPrintStateChanged()
		{
		}

		private void onNetworkError()
		{
			// A network error closes any dialog, disables printing and clears
			// canMovePrintSequence_, so a later confirm cannot start the print sequence.
			endDialog();
			printButton_.Enable = false;
			canMovePrintSequence_ = false;
		}

		//BoostUp////////////////////////////////////////////////////////////////////////
		private void BoostUp_Init()
		{
			isEndGaugeUp_ = false;
			isOutAnimationStart_ = false;
			CHUGachaRollInfo rollInfo = CHUContext.Instance.User.GachaRollInfo;
			int needCnt = getBoostNeedCnt(rollInfo.GachaId);
			// The gauge animates from PrevExBoost to AfterExBoost and calls onEndGaugeUp when it
			// finishes.
			exBooster_.setGaugeAndIncreaseAnim(needCnt, rollInfo.PrevExBoost, rollInfo.AfterExBoost, onEndGaugeUp);
		}

		private void BoostUp_Proc()
		{
			if (isEndGaugeUp_ == true)
			{
				if (isOutAnimationStart_ == false)
				{
					animatorInfo_.SetTrigger(CHUStatic.AnimID_BoostOut);
					isOutAnimationStart_ = true;
				}
				//Outアニメのループが終わるまで待つ
				if (animatorInfo_.GetCurrentAnimatorStateInfo(0).normalizedTime > 1.0f)
				{
					mode_.set(State.Select);
				}
			}
		}

		private void onEndGaugeUp()
		{
			isEndGaugeUp_ = true;
		}

		//ゲージを増減させるガチャプリントのゲージ数を取る
		private int getBoostNeedCnt(int gachaID)
		{
			CHUGameGacha gameGacha = CommonContext.Instance.CHUGachaContext.findGacha(gachaID);
			int ret = 0;
			if (gameGacha != null)
			{
				ret = gameGacha.BoostNeedCnt;
			}
			else
			{
				// A gacha id that is not found in the gacha context falls back to 10.
				ret = 10;
			}
			return ret;
		}

		//Select////////////////////////////////////////////////////////////////////////
		private void Select_Init()
		{
			CHUContext context = CHUContext.Instance;
			CHUUIHeader header = context.UIHeader;
			// Starts the selection countdown; when it expires, onTimeOutGachaSelectPrint opens the
			// confirm dialog itself.
			header.Timer.start(TimerIDEnum.getValue(TimerID.GachaSelectPrint01),
                onTimeOutGachaSelectPrint);
			enableUI(true);
			CommonContext.Instance.SoundManager.play(SoundManager.Project.CHU, (int)CHUStatic.SoundEffect.SelectMusic, 1.0f, false, Priority.SE);
		}

		private void Select_Proc()
		{
		}

		//NoPrintLog////////////////////////////////////////////////////////////////////////
		private void NoPrintLog_Init()
		{
			CHUUser user = CHUContext.Instance.User;
			CHUUIHeader header = CHUContext.Instance.UIHeader;
			// The timer is paused so that no timeout fires while the results are recorded and
			// sent.
			header.Timer.Pause = true;
			CHUGachaRollInfo rollInfo = user.GachaRollInfo;

			//印刷したカードリストにも選択したカードを登録する
			int nonPrintCount = 0;
			// Checked slots are registered as printed. Each unchecked slot adds a display eco
			// bonus and an empty print queue entry; for example, two unchecked cards mean two
			// pushEmpty calls and logEcoBonus(2).
			for (int i = 0; i < cardInfo_.Length; i++)
			{
				if (cardInfo_[i].isCheckBoxOn_ == true)
				{
					rollInfo.setPrintCard(i);
				}
				else
				{
					nonPrintCount++;
					user.addEcoBonusForDisp();
					CHUContext.Instance.PrintQueue.pushEmpty();
				}
			}

			if (0 < nonPrintCount)
			{
				user.logEcoBonus(nonPrintCount);
			}

			//NonPrintについて追加させるリストを送る
			int[] notPrintCardOrderList = rollInfo.getNotPrintCardOrderList();

			//プリントしなかったカード一覧送信
			if (1 <= notPrintCardOrderList.Length)
			{
				packet_ = new PacketUpsertUserPrintCancel(notPrintCardOrderList);
			}
			else
			{
				packet_ = null;
			}
		}

		private void NoPrintLog_Proc()
		{
			if (packet_ == null)
			{
				mode_.set(State.WaitAcceptable);
				return;
			}

			// proc is polled every frame. Only Done and Error change state; any other result keeps
			// waiting.
			switch (packet_.proc())
			{
				case PacketBase.State.Done:
					packet_ = null;
					mode_.set(State.WaitAcceptable);
					break;
				case PacketBase.State.Error:
					packet_ = null;
					toNetworkError();
					break;
			}
		}

		private void toNetworkError()
		{
			CHUContext context = CHUContext.Instance;
			context.createNetworkErrorDialog(onClickNetError);
			// SendError does nothing by itself; the scene leaves only when the error dialog is
			// answered.
			mode_.set(State.SendError);
		}

		private void onClickNetError(CHUDialog dialog, int selected)
		{
			CommonContext context = CommonContext.Instance;
			// Loads the end scene; onLoadNext then moves this scene to End.
			context.loadScene(Scene.CHUEnd, LoadSceneMode.Additive, onLoadNext);
        }

        //受信バッファに入っているパケットが期待通りのものだったら印刷に移る
        private void WaitAcceptable_Init()
		{
			CHUGachaRollInfo rollInfo = CHUContext.Instance.User.GachaRollInfo;
			// When there is nothing to print, the state goes straight to Out; otherwise
			// WaitAcceptable_Proc polls the queue each frame.
			if (rollInfo.getNeedPrintNum() <= 0)
			{
				mode_.set(State.Out);
				return;
			}
        }

        private void WaitAcceptable_Proc()
        {
            CHUContext context = CHUContext.Instance;
            bool acceptable = context.UIHeader.PrintQueue.Acceptable;
			if(acceptable)
			{
				mode_.set(State.StartPrint);
			}
        }

        //StartPrint////////////////////////////////////////////////////////////////////////
        private void StartPrint_Init()
		{
			CHUGachaRollInfo rollInfo = CHUContext.Instance.User.GachaRollInfo;
			//自分が送るカードの印刷を受けて残数表示オバケが動かされないように先に印刷されたカードリストに加えておく
			int[] printedCardId = rollInfo.getPrintCardIdList();
			CHUContext.Instance.User.AddHasPrintedCard(printedCardId);
            //ガチャ側の印刷状態を反映する印刷
			printReqCtrl_.StartPrintReqAsNormal(rollInfo.getPrintPrintStateList());
        }

        private void StartPrint_Proc()
        {
			// The error is checked first so that a failed request never reaches Out. The print
			// sound and the exit happen once no card is still waiting in the send queue.
			if (printReqCtrl_.IsErrorOccur())
			{
				toNetworkError();
				return;
			}

			if (!printReqCtrl_.IsWaitSomeCardPrintSendQueue())
			{
				CommonContext commonContext = CommonContext.Instance;
				//プリント開始
				commonContext.SoundManager.play(SoundManager.Project.CHU, (int)CHUStatic.SoundEffect.Print, 1.0f, false, Priority.SE);
				mode_.set(State.Out);
			}
        }

        //Out////////////////////////////////////////////////////////////////////////
        private void Out_Init()
		{
			CHUContext context = CHUContext.Instance;
			context.playBGM(0);
            // ロードシーン
            CommonContext.Instance.loadScene(Scene.CHUHome, LoadSceneMode.Additive, onLoadNext);
		}

		private void Out_Proc()
		{
		}

		//Next//////////////////////////////////////////////////////////////////////
		private void onLoadNext(int state, Intent intent, AsyncOperation async)
		{
			// Only state 2 acts; any other value is ignored.
			switch(state)
			{
                case 0:
                    break;
				case 2:
					mode_.set(State.End);
					break;
			}
		}

		//End////////////////////////////////////////////////////////////////////////
		private void End_Init()
		{
			enableUI(false);
			endDialog();
		}

		private void End_Proc()
		{
			CommonContext context = CommonContext.Instance;
			// Unloads this scene; End_Init has already disabled the UI and closed any dialogs.
			context.unloadScene(Scene.CHUGachaSelectPrint);
		}

		//強制終了
		private void SendError_Init()
		{

		}

		private void SendErrorog_Proc()
		{

		}

		//ダイアログ破棄
		private void endDialog()
		{
			// Safe to call with nothing open. The confirm dialog reference is cleared here, while
			// previewDialog_ is left for its own close callback.
			if (null != dialog_)
			{
				dialog_.end(true);
				dialog_ = null;
			}
			if (previewDialog_ != null)
			{
				previewDialog_.GetComponent<CHUUICardPreview>().end(false);
			}
		}

		//終了処理
		private void destroy()
		{
			CHUContext context = CHUContext.Instance;
			// A Unity object converts to false when it is null or destroyed, so the header cleanup
			// is skipped then, but canMovePrintSequence_ is still cleared.
			if (context)
			{
				CHUUIHeader header = context.UIHeader;

				CHUPrintQueue printQueue = header.PrintQueue;
				header.Timer.Pause = true;
				header.Timer.OnTimeOut = null;
				header.OnGameEnd = null;

				printQueue.removeOnStateChanged(onPrintStateChanged);
				printQueue.removeOnNetworkError(onNetworkError);
			}
			canMovePrintSequence_ = false;
		}

		//UI操作体の有効無効処理
		private void enableUI(bool enable)
		{
			// The check-all buttons are null on one-card rolls. printButton_ must already exist,
			// so this must not run before initObject.
			if (allCheckBoxSetOffButton_ != null)
			{
				allCheckBoxSetOffButton_.Enable = enable;
			}
			if (allCheckBoxSetOnButton_ != null)
			{
				allCheckBoxSetOnButton_.Enable = enable;
			}
			printButton_.Enable = enable;
			if (cardInfo_ == null)
			{
				return;
			}
			for (int i = 0; i < cardInfo_.Length; i++)
			{
				cardInfo_[i].checkBox_.enabled = enable;
				cardInfo_[i].button_.enabled = enable;
			}

		}

		//タイムアウトして使用する
		private void onTimeOutGachaSelectPrint(CommonTimer timer)
		{
			// The old timer callback is detached, and any dialog or preview is closed. The print
			// button plays its click, and a second countdown is started for the dialog, which
			// opens with isTimeout set.
			enableUI(false);
			CHUUIHeader header = CHUContext.Instance.UIHeader;
			header.Timer.Pause = true;
			header.Timer.OnTimeOut = null;
			endDialog();
			printButton_.playClick();
            header.Timer.start(TimerIDEnum.getValue(TimerID.GachaSelectPrintTimeout), onTimeOutGachaSelectPrintDialog);
			makePrintConfirmDialog(true);
		}

		//プリント実行確認ダイアログがタイムアウトして使用する
		private void onTimeOutGachaSelectPrintDialog(CommonTimer timer)
		{
			// An expired dialog is confirmed as if OK were pressed. It still goes through
			// printConfirmDialogCallBack, so canMovePrintSequence_ is still checked.
			enableUI(false);
			CHUUIHeader header = CHUContext.Instance.UIHeader;
			header.Timer.Pause = true;
			header.Timer.OnTimeOut = null;
			dialog_.playOkClick();
			endDialog();
			printConfirmDialogCallBack(dialog_, (int)CHUDialog.MemberIndex.OK);
		}

		/// <summary>
		/// Listed in flow order; SendError holds the scene until the error dialog is answered.
		/// </summary>
		private enum State
		{
			In,
			BoostUp,
			Select,
			NoPrintLog,
			WaitAcceptable,	// Send Print.ReAct or Print.Cancel
			StartPrint,
			Out,
			End,
			SendError,
		};

		/// <summary>
		/// Per-slot state: the spawned objects, the card id taken from the roll log, and the
		/// current checkbox selection.
		/// </summary>
		private class CardInfo
		{
			public GameObject objWhole_;
			public Button checkBox_;
			public int cardId_;
			public UI_CCH_CardData_00 card_;
			public Animator animatorCheckBox_;
			public bool isCheckBoxOn_;
			public Button button_;

			public void updateCard()
			{
				// Builds the display data from the card id alone and shows the small card image.
				CommonContext commonContext = CommonContext.Instance;

				UI_CCH_CardData_00.DispInfo dispInfo = new UI_CCH_CardData_00.DispInfo();
				dispInfo.clear(cardId_);
				card_.set(dispInfo);
				card_.setSmallImage();

			}
		};
	}
}
