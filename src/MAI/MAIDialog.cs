/*
 * A modal dialog component that shows one of several content layouts (plain text, buying a card
 * while waiting for credit, buying a card with enough credit, or a card print preview), creates
 * its buttons and reports the chosen result to a callback. An initialize method picks the layout,
 * fills it, creates the buttons and puts mode_ in Init. mode_ is ticked in Update, and the Init_,
 * WaitCancel_ and End_ methods are its per-state entry and per-frame handlers. A click or timeout
 * goes through invoke and setEndState, which may wait in WaitCancel until electronic money is
 * idle, then plays the out animation in End. The callback runs either once the click is settled or
 * after that animation, depending on the bits in flags_.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using CardMaker.Common;
using CardMaker.MAI.MaiStudio;
using CardMaker.MAI.DB;

namespace CardMaker.MAI
{
	public class MAIDialog : MonoBehaviour
	{
		#region MAIDialogType

		/// <summary>
		/// Each value is used as an index into contents_, so the order of contents_ in the
		/// inspector must match this order.
		/// </summary>
		public enum DialogType
		{
			Text = 0,
			BuyCardWaitCredit,
			BuyCardEnough,
			Printing,
			MAX
		}

		#endregion

		#region State

		/// <summary>
		/// Init shows the dialog and waits for input or timeout, WaitCancel waits for an electronic
		/// money operation to go idle, End plays the out animation, and None means finished.
		/// </summary>
		public enum State
		{
			None = 0,
			Init,
			WaitCancel,
			End,
			MAX
		}

		#endregion

		#region constants

		/// <summary>
		/// Icon pattern numbers for the map and freedom description icons; card types missing here
		/// fall back to the GoldPass entry through toCardTypeIconPtn.
		/// </summary>
		static readonly Dictionary<CardTypeName.Table, int> toIconPtn_ = new Dictionary<CardTypeName.Table,int>
			{
				{ CardTypeName.Table.GoldPass, 0 },
				{ CardTypeName.Table.SilverPass, 1 },
				{ CardTypeName.Table.BronzePass, 2 },
				{ CardTypeName.Table.FreedomPass, 3 }
			};

		#endregion


		#region Prefab

		[SerializeField]
		private GameObject prefabButton_;
		[SerializeField]
		private GameObject prefabCreditInfo_;
		[SerializeField]
		private GameObject prefabEMoneyInfo_;
		[SerializeField]
		private GameObject prefabCardData_;
		[SerializeField]
		private GameObject prefabIconDescription_;
		[SerializeField]
		private GameObject prefabCardS_;

		#endregion

		#region serialize fields

		[SerializeField]
		private Animator animator_;

		/// <summary>
		/// One content root per DialogType; enableContent activates exactly one of them and
		/// deactivates the rest.
		/// </summary>
		[SerializeField]
		private GameObject[] contents_;

		/// <summary>
		/// Both windows are handed the RectTransform of the active content each time a layout is
		/// shown or finished filling.
		/// </summary>
		[SerializeField]
		private MU3UIContains window0_;

		[SerializeField]
		private MU3UIContains window1_;

		#endregion

		#region

		/// <summary>
		/// Result_OK and Result_Yes share the value 0, so a callback cannot tell a timeout or OK
		/// press from a Yes by the index alone.
		/// </summary>
		public const int Result_Yes = 0;
		public const int Result_No = 1;

		public const int Result_OK = 0;

		// CommonDialog
		public const string NameOK = "Bt_OK";
		public const string NameYes = "Bt_Yes";
		public const string NameNo = "Bt_No";

		// Object
		public const string NameText = "TXT_Dialog";

		/// <summary>
		/// These names must match child objects in the content hierarchies, because they are found
		/// with Find or findChildRecursive and the result is used without a null check.
		/// </summary>
		public const string NameTextCredit = "TXT_Credit";
		public const string NameTextPurchase = "TXT_Dialog_Purchase";
		public const string NameCreditRoot = "Null_Credit_Num";
		public const string NameBanner = "Dummy_Banner";
		public const string NameCard = "DMY_Card";
		public const string NameChara = "DMY_Character";
		
		public const string NameCreditCount = "NUM_MAXATK";
		
		public const string NameAttention = "TXT_Attention";
		public const string NameExpirationDate = "TXT_ExpirationDate";
		
		public const string NameCreditConsumeParent = "NUL_Credit_Num";
		public const string NameCreditConsume = "TXT_Credits_01";
		public const string NameCharaNameText = "TXT_CharaName";
		
		public const string NameInsertCoins = "SWH_ANM_CMN_info_Credit";
		public const string NameEMoneyUsable = "SWH_ANM_CMN_info_Emoney";
		
		public const string NameNew = "SWH_New_big";
		
		public const string NameSWHCardS = "SWH_Card_S";
		
		public const string NamePATDescription00 = "SWH_Icon_Description_00";
		public const string NamePATDescription01 = "SWH_Icon_Description_01";
		public const string NamePATDescription02 = "SWH_Icon_Description_02";

		/// <summary>
		/// The {0} slot receives payCredit in the wait-credit layout and the card type name in the
		/// enough-credit layout.
		/// </summary>
		public const string FormatCreditConsume = "{0}クレジット消費します";
		public const string FormatPurchaseConsume = "{0} を購入します。";
		
		// Printing
		public static readonly Vector2 CardScale = new Vector2(0.6722222f, 0.6712871f);

		#endregion

		public bool IsEnd
		{
			// True once ending has begun (Flag_End) even while WaitCancel or End are still
			// running, or once the state has returned to None.
			get { return mode_.get() == (int)State.None || false != check(Flag_End); }
		}

		public bool IsEMoney
		{
			get { return check(Flag_EMoney); }
		}

		public CommonDialogButton Button0
		{
			get { return button0_; }
		}

		public CommonDialogButton Button1
		{
			get { return button1_; }
		}

		public DialogType Type
		{
			get { return dialogType_; }
		}

		public MU3Text MainContent
		{
			get { return mainContent_; }
		}

		public float Timeout
		{
			get { return timeout_; }
			// Sets the remaining countdown too, so changing it mid-dialog restarts the timeout
			// from the new value.
			set { timeout_ = time_ = value; }
		}

		#region publics

		public void clearDelegate()
		{
			onClick_ = null;
		}

		/// <summary>
		/// Passing true drops the callback so that nothing is reported when the dialog closes.
		/// </summary>
		public void end(bool clearCallback)
		{
			if (false != clearCallback)
			{
				onClick_ = null;
			}
			setEndState();
		}

		/// <summary>
		/// Forces Flag_AutoDestroy so the object is destroyed after the out animation, and clears
		/// the callback so no result is sent.
		/// </summary>
		public void destroy()
		{
			@set(Flag_AutoDestroy);
			onClick_ = null;
			setEndState();
		}

		/// <summary>
		/// Does nothing in layouts without a button0_, such as the cancel-only wait-credit layout
		/// or a dialog with no buttons.
		/// </summary>
		public void playOkClick()
		{
			if (button0_)
			{
				button0_.playClick();
				return;
			}
		}

		public void playCancelClick()
		{
			if (button1_)
			{
				button1_.playClick();
				return;
			}
		}

		#endregion


		/// <summary>
		/// Unlike the string overload, this one defaults to Flag_DelayClick as well, so its
		/// callback runs only after the out animation.
		/// </summary>
		public void initialize(TextID textId,
								int numButtons,
								Action<MAIDialog, int> onClick,
								float timeout,
								int flags = Flag_AutoDestroy | Flag_DelayClick,
								Action<MAIDialog> onUpdate = null)
		{
			var msg = TextIDEnum.getText(textId);
			initialize(msg, numButtons, onClick, timeout, flags, onUpdate);
		}

		/// <summary>
		/// Also used by the info dialogs below; every parameter is stored before mode_ enters Init,
		/// since Init_Init reads timeout_.
		/// </summary>
		public void initialize(string msg, 
								int numButtons, 
								Action<MAIDialog, int> onClick, 
								float timeout, 
								int flags = Flag_AutoDestroy,
								Action<MAIDialog> onUpdate = null)
		{
			onClick_ = onClick;

			dialogType_ = DialogType.Text;

			timeout_ = timeout;
			flags_ = flags;
			onUpdate_ = onUpdate;


			var go = enableContent((int)dialogType_);
			var trans = go.transform;

			mainContent_ = trans.Find(NameText).GetComponent<MU3Text>();
			mainContent_.text = msg;

			createButtonsAsNum(trans, numButtons);

			mode_.set(State.Init);
		}

		/// <summary>
		/// Chooses a layout by whether the user already has enough credit for this card type, then
		/// fills the shared attention text, version text and card preview in both cases.
		/// </summary>
		public void initializeBuyCardDialog(int cardId, int charaId, 
											Action<MAIDialog, int> onCreditEnough,
											Texture2D textureHoloMask,
											Action<MAIDialog, int> onClick)
		{
			onClick_ = onClick;
			// A negative timeout keeps Init_Proc from ever counting down, so only a click, enough
			// credit, or end() closes this dialog.
			timeout_ = -1;
			flags_ = Flag_AutoDestroy | Flag_DelayClick;

			GameObject go = null;
			
			var cardType = MAIStudioHelper.cardIdToType(cardId);
			var payCredit = MAIStudioHelper.getCredit(cardType);
			
			var ableBuy = MAIUser.isEnoughCredit(payCredit);
			
			Transform transContent = null;
			
			// Not enough credit: show the cancel-only layout and let procCredit watch the credit
			// count until it reaches payCredit.
			if (false == ableBuy)
			{
				dialogType_ = DialogType.BuyCardWaitCredit;
				go = enableContent((int)dialogType_, false);
				transContent = go.transform;
				
				// Three selects the single Cancel button, which reports Result_No through
				// onClickNo.
				createButtonsAsNum(transContent, 3);
				
				var transCreditParent = Utility.findChildRecursive<RectTransform>(transContent, NameCreditConsumeParent);
				
				var consumeCredit = Utility.findChildRecursive<MU3Text>(transCreditParent, NameCreditConsume);
				consumeCredit.text = string.Format(FormatCreditConsume, payCredit);
				
				var consumeCounter = Utility.findChildRecursive<MU3UICounter>(transContent, NameCreditCount);
				
				var creditInfo = Utility.findChildRecursive(transContent, NameInsertCoins);
				var emoneyInfo = Utility.findChildRecursive(transContent, NameEMoneyUsable);
				Utility.disableImageComponent(creditInfo);
				Utility.disableImageComponent(emoneyInfo);

				// onCreditEnough replaces onClick_ inside the coroutine once credit is sufficient,
				// so the buy action runs through the same end sequence as a click.
				StartCoroutine(procCredit(payCredit, consumeCounter, creditInfo, emoneyInfo, onCreditEnough));
			}
			else
			{
				dialogType_ = DialogType.BuyCardEnough;
				go = enableContent((int)dialogType_, false);
				transContent = go.transform;

				var transCreditParent = Utility.findChildRecursive(transContent, NameCreditRoot);
				if (transCreditParent)
				{
					transCreditParent.gameObject.SetActive(false);
				}
				
				createButtonsAsNum(transContent, 2);
				
				var transPurchase = Utility.findChildRecursive<RectTransform>(transContent, NameTextPurchase);
				var textPurchase = transPurchase.gameObject.GetComponentInChildren<MU3Text>();
				
				var cardName = MAIStudioHelper.cardIdToCardTypeName(cardId);
				textPurchase.text = string.Format(FormatPurchaseConsume, cardName);

				// 購入ブザー
				MAIContext.playSE((int)MaiStudio.SEDefine.SE_Buy_Buzzer);
			}

			// The attention line is shown only when the user has a notice about the card's effect
			// resting, with the rest days filled into the text.
			var user = MAIContext.Instance.User;
			
			var textAttention = Utility.findChildRecursive<MU3Text>(transContent, NameAttention);
			if (false != user.isCardEffectRestNotice(cardId))
			{
				textAttention.text= string.Format(TextIDEnum.getText(TextID.SameCardEffectRest), user.getCardEffectRestDay(cardId));
				textAttention.gameObject.SetActive(true);
			}
			else
			{
				textAttention.gameObject.SetActive(false);
			}
			
			var textVersion = Utility.findChildRecursive<MU3Text>(transContent, NameExpirationDate);
			var format = TextIDEnum.getText(TextID.InfoCardThisVersion);
			var versionName = MAIStatic.getVersionName(MAIStudioHelper.cardIdToVersionId(cardId));
			textVersion.text = string.Format(format, versionName);
			
			// カード表示

			initializeBuyCardDialog_CardEffectObj(charaId, cardType, transContent, textureHoloMask);

			// Content was enabled without adjustment, so the windows are fitted here after the
			// card preview and texts are in place.
			if (null != go)
			{
				RectTransform rectGo = go.GetComponent<RectTransform>();
				window0_.set(rectGo);
				window1_.set(rectGo);
			}

			mode_.set(State.Init);
		}
		
		/// <summary>
		/// Builds the card preview and fills up to three description slots with icons for the
		/// effects this card type has.
		/// </summary>
		void initializeBuyCardDialog_CardEffectObj(int charaId, CardTypeName.Table type, Transform transContent, Texture2D textureHoloMask)
		{
			var transCardS = Utility.findChildRecursive(transContent, NameSWHCardS);
			Utility.disableImageComponent(transCardS);
			
			var go = Utility.Instantiate(prefabCardS_, transCardS);
			var script = go.GetComponent<MAIUICardS>();
			
			script.disableAll();
			script.setupNewSprite(type, charaId);
			
			if (false != MAIStudioHelper.isHolo(type))
			{
				script.setHoloMask(textureHoloMask);
			}
			
			// PATマーク
			
			var transicLevelBonus = Utility.findChildRecursive(transContent, NamePATDescription00);
			var transicMapBonus = Utility.findChildRecursive(transContent, NamePATDescription01);
			var transicFreedom = Utility.findChildRecursive(transContent, NamePATDescription02);
			
			Utility.disableImageComponent(transicLevelBonus);
			Utility.disableImageComponent(transicMapBonus);
			Utility.disableImageComponent(transicFreedom);
			
			Transform[] parents = { transicLevelBonus, transicMapBonus, transicFreedom };
			
			var setMap = false;
			var setFreedom = false;
			var setMaster = false;
			var setRate = false;
			var setLevelBonus = false;
			
			// Each slot takes the first effect kind in priority order that the type has and is not
			// yet shown; for example a type reporting only map and master effects gets map in slot
			// 0, master in slot 1 and nothing in slot 2. The map icon is never shown when the
			// level bonus icon is.
			for (int i=0; i<parents.Length; ++i)
			{
				if (false == setLevelBonus && MAIStudioHelper.isLevelBonusEff(type))
				{
					// Jリワード
					var script_ = Utility.Instantiate(prefabIconDescription_, parents[i]).GetComponentInChildren<MU3UIImageChanger>();
					script_.patternNumber = 6;
					setLevelBonus = true;
				}
				else if (false == setMap && MAIStudioHelper.isMapBonusEff(type) && false == setLevelBonus)
				{
					// MAP
					var script_ = Utility.Instantiate(prefabIconDescription_, parents[i]).GetComponentInChildren<MU3UIImageChanger>();
					// Map and freedom icons both take their pattern from the card type via
					// toIconPtn_, while the other kinds use fixed patterns.
					script_.patternNumber = toCardTypeIconPtn(type);
					setMap = true;
				}
				else if (false == setFreedom && MAIStudioHelper.isFreedomEff(type))
				{
					// フリーダム
					var script_ = Utility.Instantiate(prefabIconDescription_, parents[i]).GetComponentInChildren<MU3UIImageChanger>();
					script_.patternNumber = toCardTypeIconPtn(type);
					setFreedom = true;
				}
				else if (false == setMaster && MAIStudioHelper.isMasterEff(type))
				{
					// マスター
					var script_ = Utility.Instantiate(prefabIconDescription_, parents[i]).GetComponentInChildren<MU3UIImageChanger>();
					script_.patternNumber = 4;
					setMaster = true;
				}
				else if (false == setRate && MAIStudioHelper.isRatingMusicEff(type))
				{
					// レート
					var script_ = Utility.Instantiate(prefabIconDescription_, parents[i]).GetComponentInChildren<MU3UIImageChanger>();
					script_.patternNumber = 5;
					setRate = true;
				}
				else
				{
					continue;
				}
			}
		}

		/// <summary>
		/// CharaIndexで呼び出す場合
		/// CharaIndexからCharaIdを割出し処理を行います。
		/// </summary>
		/// <param name="cardID">CardId.</param>
		/// <param name="charaIndex">Chara index.</param>
		/// <param name="onClick">On click.</param>
		/// <param name="timeout">Timeout.</param>
		/// <param name="textureHoloMask">Texture holo mask.</param>
		/// <param name="flags">Flags.</param>
		public void initializePrintingWithCharaIndex(int cardID, 
																	 int charaIndex,
																	 Action<MAIDialog, int> onClick, 
																	 float timeout,
																	 Texture2D textureHoloMask = null,
																	 int flags = Flag_AutoDestroy | Flag_DelayClick)
		{
			// Converts the character index within the card to a character id, then follows the
			// same path as a direct id.
			int charaId = MAIStudioHelper.getCharaId (cardID, charaIndex);
			initializePrintingWithCharaId (cardID, charaId, onClick, timeout, textureHoloMask, flags);
		}
		
		/// <summary>
		/// 直接CharaIdを指定した場合の呼び出し
		/// </summary>
		public void initializePrintingWithCharaId(int cardID, 
			int charaId,
			Action<MAIDialog, int> onClick, 
			float timeout,
			Texture2D textureHoloMask = null,
			int flags = Flag_AutoDestroy | Flag_DelayClick)
		{
			// Both printing entry points build a DispInfo from the current user data and refresh
			// its end date before the shared setup.
			var dispInfo = new UI_CMA_CardData_00.DispInfo();
			dispInfo.setupWithCharaId(cardID, charaId, MAIContext.Instance.User.Data);
			dispInfo.updateEndDate();
			initializePrinting_sub (dispInfo, onClick, timeout, textureHoloMask, flags);
		}

		public void initializePrintingWithUserCard(UserCard userCard,
			Action<MAIDialog, int> onClick, 
			float timeout,
			Texture2D textureHoloMask = null,
			int flags = Flag_AutoDestroy | Flag_DelayClick)
		{
			var dispInfo = new UI_CMA_CardData_00.DispInfo();
			dispInfo.setupWithUserCard(userCard, MAIContext.Instance.User.Data);
			dispInfo.updateEndDate();
			initializePrinting_sub (dispInfo, onClick, timeout, textureHoloMask, flags);
		}

		/// <summary>
		/// Shared printing setup: one OK button and a card data prefab placed under the card
		/// placeholder and scaled by CardScale.
		/// </summary>
		private void initializePrinting_sub(UI_CMA_CardData_00.DispInfo dispInfo,
			Action<MAIDialog, int> onClick, 
			float timeout,
			Texture2D textureHoloMask = null,
			int flags = Flag_AutoDestroy | Flag_DelayClick)
		{
			onClick_ = onClick;
			timeout_ = timeout;
			flags_ = flags;

			dialogType_ = DialogType.Printing;
			var go = enableContent((int)dialogType_, false);
			var trans = go.transform;

			createButtonsAsNum(trans, 1);
			
			var transCard = Utility.findChildRecursive(trans, NameCard);
			Utility.disableImageComponent(transCard);

			var script = Utility.Instantiate(prefabCardData_, transCard).GetComponentInChildren<UI_CMA_CardData_00>();
			script.transform.localScale = CardScale;

			script.set(dispInfo);

			script.setImage();
			script.setLinear();
			if (textureHoloMask != null)
			{
				script.setHoloMask(textureHoloMask);
			}
			
			// Fitted after the card is built, as with the buy-card layouts.
			RectTransform rect = go.GetComponent<RectTransform>();
			window0_.set(rect);
			window1_.set(rect);
			
			
			mode_.set(State.Init);
		}

		/// <summary>
		/// レコード情報復旧 印刷関数 
		/// </summary>
		/// <param name="onClick">On click.</param>
		/// <param name="timeout">Timeout.</param>
		/// <param name="flags">Flags.</param>
		public void initializeInfoRecoveryPrint(Action<MAIDialog, int> onClick, 
		                                  float timeout, 
		                                  int flags = Flag_AutoDestroy | Flag_DelayClick)
		{
			dialogType_ = DialogType.Text;
			var msg = TextIDEnum.getText (TextID.InfoRecoveryPrint);
			
			initialize (msg, 1, onClick, timeout, flags);
		}
		
		
		/// <summary>
		/// 印刷可能移行でカード出力をしようとした場合に出る表示
		/// </summary>
		/// <param name="onClick">On click.</param>
		/// <param name="timeout">Timeout.</param>
		/// <param name="flags">Flags.</param>
		public void initializeInfoNoPrintableChara(Action<MAIDialog, int> onClick, 
		                                  float timeout, 
		                                  int flags = Flag_AutoDestroy | Flag_DelayClick)
		{
			dialogType_ = DialogType.Text;
			var msg = TextIDEnum.getText (TextID.InfoNoPrintableChara);
			
			initialize (msg, 1, onClick, timeout, flags);
		}
		
		
		/// <summary>
		/// カード出力失敗時にだす表示
		/// </summary>
		/// <param name="onClick">On click.</param>
		/// <param name="timeout">Timeout.</param>
		/// <param name="flags">Flags.</param>
		public void initializeRecoveryPrintInfo(Action<MAIDialog, int> onClick, 
		                                  float timeout, 
		                                  int flags = Flag_AutoDestroy | Flag_DelayClick)
		{
			dialogType_ = DialogType.Text;
			var msg = TextIDEnum.getText (TextID.RecoveryPrintInfo);
			
			initialize (msg, 1, onClick, timeout, flags);
		}

		#region MonoBehaviour

		void Awake()
		{
			mode_ = new Mode<MAIDialog, State>(this);
		}

		/// <summary>
		/// Runs the current state handler first, then the optional per-frame callback given to
		/// initialize.
		/// </summary>
		void Update()
		{
			mode_.update();

			if (null != onUpdate_)
			{
				onUpdate_(this);
			}

		}

		/// <summary>
		/// Turns the electronic money menu back off if this dialog enabled it and is destroyed
		/// before WaitCancel did so.
		/// </summary>
		void OnDestroy()
		{
			enableEMoney(false);
		}

		#endregion

		#region modes

		/// <summary>
		/// Restarts the countdown from timeout_ each time Init is entered.
		/// </summary>
		void Init_Init()
		{
			time_ = timeout_;
			
			animator_.SetTrigger(CommonStatic.AnimID_In);

			if (ContextBase<CommonContext>.Instance)
			{
				MAIContext.playSE((int)SEDefine.SE_Allow_Alert03);
			}
		}

		/// <summary>
		/// A countdown runs only for positive timeouts and fires at -1 rather than 0; with timeout
		/// 5, time_ goes 5 to -1, so Result_OK is reported about 6 seconds after opening.
		/// </summary>
		void Init_Proc()
		{
			if (0 < timeout_)
			{
				time_ -= Time.deltaTime;
				if (-1 >= time_)
				{
					invoke(Result_OK);
				}
			}
		}

		/// <summary>
		/// Pauses the header timer so the screen cannot time out while an electronic money
		/// operation finishes; WaitCancel_Proc resumes it.
		/// </summary>
		void WaitCancel_Init()
		{
			var context = ContextBase<CommonContext>.Instance;
			MAIContext.Instance.UIHeader.Timer.Pause = true;
		}

		/// <summary>
		/// Polled every frame until the electronic money status is Idle, then the dialog moves to
		/// End.
		/// </summary>
		void WaitCancel_Proc()
		{
			var emoney = ContextBase<CommonContext>.Instance.EMoney;
			if (EMoney.Status.Idle == emoney.getStatus())
			{
				enableEMoney(false);

				// Without Flag_DelayClick the callback runs here, and invoke leaves it to this
				// state. With that flag it runs only in End_Proc.
				if (false == check(Flag_DelayClick) && null != onClick_)
				{
					onClick_(this, selected_);
				}

				var context = MAIContext.Instance;
				context.UIHeader.Timer.Pause = false;

				mode_.set(State.End);
			}

		}

		/// <summary>
		/// Starts the out animation that End_Proc waits on.
		/// </summary>
		void End_Init()
		{
			animator_.SetTrigger(CommonStatic.AnimID_Out);

			if (ContextBase<CommonContext>.Instance)
			{
				MAIContext.playSE((int)SEDefine.SE_Allow_Alert04);
			}
		}

		/// <summary>
		/// Waits until the current animation state on layer 0 has played through once, then
		/// finishes the dialog.
		/// </summary>
		void End_Proc()
		{
			var currentTransInfo = animator_.GetCurrentAnimatorStateInfo(0);
			if (1.0f <= currentTransInfo.normalizedTime)
			{
				mode_.set(State.None);

				if (false != check(Flag_AutoDestroy))
				{
					// Unity defers Destroy to the end of the frame, so the callback below still
					// runs on a live object.
					Destroy(gameObject);
				}
				if (false != check(Flag_DelayClick) && null != onClick_)
				{
					onClick_(this, selected_);
				}
			}
		}

		#endregion

		/// <summary>
		/// Any card type not in toIconPtn_ gets the GoldPass pattern.
		/// </summary>
		private static int toCardTypeIconPtn(CardTypeName.Table cardType)
		{
			if (false == toIconPtn_.ContainsKey(cardType))
			{
				return toIconPtn_[CardTypeName.Table.GoldPass];
			}

			return toIconPtn_[cardType];
		}

		/// <summary>
		/// The returned object is taken from dialogType_, not from type, so callers set dialogType_
		/// first; adjust false lets the caller fit the windows after filling the content.
		/// </summary>
		private GameObject enableContent(int type, bool adjust = true)
		{
			var go = contents_[(int)dialogType_];
			for (int i=0; i<contents_.Length; ++i)
			{
				contents_[i].SetActive(i == type);
			}

			if (false != adjust)
			{
				RectTransform rectGo = go.GetComponent<RectTransform>();
				window0_.set(rectGo);
				window1_.set(rectGo);
			}

			return go;
		}

		/// <summary>
		/// Activates the named slot, hides its placeholder image and places a CommonDialogButton in
		/// it.
		/// </summary>
		private CommonDialogButton createButton(Transform parent, string name, CommonDialogButton.Type type, Action<MU3UIButton> onClick)
		{
			var trans = parent.Find(name);
			trans.gameObject.SetActive(true);
			
			Utility.disableImageComponent(trans);
			
			var button = trans.GetComponentInChildren<CommonDialogButton>();
			// A button left from an earlier initialize on this dialog is reused; it is re-enabled
			// and reset because disableUI turned it off when that dialog ended.
			if (null == button)
			{
				button = Utility.Instantiate(prefabButton_, trans).GetComponent<CommonDialogButton>();
			}
			else
			{
				button.enabled = true;
				button.reset();
			}

			button.OnClick = onClick;
			button.ButtonType = type;
			
			return button;
		}

		private void disableButton(Transform parent, string name)
		{
			var trans = parent.Find(name);
			trans.gameObject.SetActive(false);
		}

		/// <summary>
		/// Clears both button references first, so a layout without a given button leaves it null
		/// and the play and disable methods skip it.
		/// </summary>
		private void createButtonsAsNum(Transform transContent, int numButtons)
		{
			button0_ = button1_ = null;

			switch (numButtons)
			{
			case 1:
			{
				disableButton(transContent, NameYes);
				disableButton(transContent, NameNo);

				button0_ = createButton(transContent, NameOK, CommonDialogButton.Type.OK, onClickOK);
			} break;
			case 2:
			{
				disableButton(transContent, NameOK);
				
				button0_ = createButton(transContent, NameYes, CommonDialogButton.Type.Yes, onClickYes);
				button1_ = createButton(transContent, NameNo, CommonDialogButton.Type.No, onClickNo);
			} break;
			case 3:
				{
					disableButton(transContent, NameYes);
					disableButton(transContent, NameNo);
					
					// The OK slot becomes a Cancel button stored as button1_, so playCancelClick
					// presses it and playOkClick does nothing.
					button1_ = createButton(transContent, NameOK, CommonDialogButton.Type.Cancel, onClickNo);
				} break;
			// With zero or any other count no button is shown, and the dialog closes only by
			// timeout or by end or destroy.
			default:
			{
				disableButton(transContent, NameYes);
				disableButton(transContent, NameNo);
				disableButton(transContent, NameOK);
			} break;
			}
		}

		#region

		/// <summary>
		/// True only when every bit of flag is set in flags_; each Flag_ constant is a single bit.
		/// </summary>
		private bool check(int flag)
		{
			return flag == (flags_ & flag);
		}

		private void set(int flag)
		{
			flags_ |= flag;
		}

		private void reset(int flag)
		{
			flags_ &= ~flag;
		}

		/// <summary>
		/// Flag_EMoney records whether this dialog turned the menu on, so repeated calls with the
		/// same value return early; without a CommonContext nothing changes, the flag included.
		/// </summary>
		private void enableEMoney(bool enable)
		{
			if (enable == check(Flag_EMoney))
			{
				return;
			}

			if (! ContextBase<CommonContext>.Exists)
			{
				return;
			}
			var context = ContextBase<CommonContext>.Instance;


			if (enable)
			{
				context.ContextUI.UICredit.EnableEMoneyMenu = true;
				context.ContextUI.UICredit.VisibleEMoneyMenu = true;
				set(Flag_EMoney);
			}
			else
			{
				context.ContextUI.UICredit.EnableEMoneyMenu = false;
				context.ContextUI.UICredit.VisibleEMoneyMenu = false;
				reset(Flag_EMoney);
			}
		}

		/// <summary>
		/// True blocks the electronic money menu itself; false only blocks new deals, leaving the
		/// menu so a running operation can finish.
		/// </summary>
		private void disableEMoneyDeal(bool disableMenu)
		{
			if (! ContextBase<CommonContext>.Exists)
			{
				return;
			}
			var context = ContextBase<CommonContext>.Instance;

			if (disableMenu)
			{
				// 電子マネー自体を利用不可
				context.ContextUI.UICredit.EnableEMoneyMenu = false;
			}
			else
			{
				// 電子マネー利用不可
				context.ContextUI.UICredit.EnableEMoneyDeal = false;
			}

		}

		/// <summary>
		/// Runs each frame while the wait-credit layout is open, showing how many credits are
		/// missing and ending the dialog as Yes with onCreditEnough once the cost can be paid.
		/// </summary>
		private IEnumerator procCredit(int payCredit, MU3UICounter counter, Transform transCreditInfo, Transform transEMoneyInfo, Action<MAIDialog, int> onCreditEnough)
		{
			var commonContext = ContextBase<CommonContext>.Instance;
			var emoney = commonContext.EMoney;

			var timer = MAIContext.Instance.UIHeader.Timer;

			enableEMoney(true);

			MAIContext.playSE((int)SEDefine.SE_Coin_Insert);
			var prevCredit = commonContext.AMManager.Credit.Count;
			GameObject creditInfo = null;
			GameObject emoneyInfo = null;
			for (; ;)
			{
				// Flag_End is set by setEndState, so cancelling or ending the dialog stops this
				// loop.
				if (false != check(Flag_End))
				{
					break;
				}
				var availEMoney = emoney.CanOperateDeal;
				var numCredit = commonContext.AMManager.Credit.Count;

				// Clamped at zero; for example with payCredit 3 and 1 credit present, need is 2
				// and the credit prompt stays up.
				var need = Mathf.Max(payCredit - numCredit, 0);

				if (0 < need)
				{
					if (null == creditInfo)
					{
						creditInfo = Utility.Instantiate(prefabCreditInfo_, transCreditInfo);
					}
					if (availEMoney)
					{
						if (null == emoneyInfo)
						{
							emoneyInfo = Utility.Instantiate(prefabEMoneyInfo_, transEMoneyInfo);
						}
					}
					else
					{
						Utility.destroyGameObject(ref emoneyInfo);
					}

				}
				else
				{
					if (null != creditInfo)
					{
						Destroy(creditInfo);
						creditInfo = null;
					}

					if (null != emoneyInfo)
					{
						Destroy(emoneyInfo);
						emoneyInfo = null;
					}
				}

				counter.CounterAsInt = need;

				// Each increase in credit adds the Restore time to the header timer; prevCredit
				// then tracks the new count.
				if (prevCredit < numCredit)
				{
					prevCredit = numCredit;
					timer.addCount(TimerIDEnum.getValue(TimerID.Restore));
				}

				// onClickYes goes through invoke, so the new callback receives Result_Yes via the
				// normal end sequence.
				if (commonContext.AMManager.Credit.isGameCostEnough(CardMaker.Common.AM.Credit.GameCost.Credit1, payCredit))
				{
					// enough
					onClick_ = onCreditEnough;
					onClickYes(null);
					
					break;
				}


				// While electronic money can be used, the timer waits at timeout only during an
				// operation in progress.
				if (availEMoney)
				{
					timer.WaitAtTimeout = emoney.IsInOperating;
				}
				else
				{
					timer.WaitAtTimeout = false;
				}

				yield return null;
			}
		}

		#endregion

		/// <summary>
		/// Clears the timer wait, disables the buttons and sets Flag_End; only when in Init does it
		/// also change state, so later calls leave the state unchanged.
		/// </summary>
		private void setEndState()
		{
			if (MAIContext.Exists)
			{
				var timer = MAIContext.Instance.UIHeader.Timer;
				timer.WaitAtTimeout = false;
			}
			disableUI();

			set(Flag_End);

			var state = (State)mode_.get();
			switch (state)
			{
			case State.Init:
			{
				// 電子マネー課金中なら処理しないで取りやめ状態に
				if (ContextBase<CommonContext>.Exists)
				{
					var emoney = ContextBase<CommonContext>.Instance.EMoney;
					// If no electronic money operation is running the whole menu is disabled,
					// otherwise only new deals are blocked so the running one can finish before
					// WaitCancel moves on.
					if (false == emoney.IsAvailable || false == emoney.IsInOperating)
					{
						disableEMoneyDeal(true);
					}
					else
					{
						disableEMoneyDeal(false);
					}
					mode_.set(State.WaitCancel);
				}
				else
				{
					mode_.set(State.End);
				}
			} break;
			}
		}

		/// <summary>
		/// Records the result and starts ending; the callback runs here only when the dialog goes
		/// straight to End without Flag_DelayClick.
		/// </summary>
		private void invoke(int index)
		{
			// Taken before setEndState, because setEndState moves the state out of Init.
			var toWaitCancel = State.Init == (State)mode_.get() && ContextBase<CommonContext>.Exists;
			selected_ = index;
			setEndState();
			
			if (false == toWaitCancel && false == check(Flag_DelayClick) && null != onClick_)
			{
				onClick_(this, selected_);				
			}
		}

		private void onClickYes(MU3UIButton button)
		{
			invoke(Result_Yes);
		}
		
		private void onClickNo(MU3UIButton button)
		{
			invoke(Result_No);
		}

		private void onClickOK(MU3UIButton button)
		{
			invoke(Result_OK);
		}

		/// <summary>
		/// Keeps further clicks from reaching invoke once ending has started.
		/// </summary>
		private void disableUI()
		{
			if (null != button0_)
			{
				button0_.enabled = false;
			}
			if (null != button1_)
			{
				button1_.enabled = false;
			}
		}

		#region

		/// <summary>
		/// Created in Awake, so initialize must not be called before the component has awoken.
		/// </summary>
		Mode<MAIDialog, State> mode_;

		DialogType dialogType_;

		/// <summary>
		/// Bit set of the Flag_ constants, replaced by each initialize and updated by set and
		/// reset.
		/// </summary>
		int flags_;

		Action<MAIDialog, int> onClick_;

		/// <summary>
		/// Result index passed to onClick_, set by invoke and read when the callback finally runs.
		/// </summary>
		int selected_;
		
		/// <summary>
		/// Countdown length given to initialize; zero or negative disables the timeout.
		/// </summary>
		float timeout_;
		/// <summary>
		/// Remaining time, reset from timeout_ in Init_Init and reduced each frame in Init_Proc.
		/// </summary>
		float time_;

		/// <summary>
		/// button0_ holds OK or Yes and button1_ holds No or Cancel; either may be null depending
		/// on the button count.
		/// </summary>
		CommonDialogButton button0_;
		CommonDialogButton button1_;

		MU3Text mainContent_;
		/// <summary>
		/// Called every frame from Update after the state handler, when set.
		/// </summary>
		Action<MAIDialog> onUpdate_;

		#endregion

		/// <summary>
		/// AutoDestroy destroys the object after the out animation, DelayClick defers the callback
		/// until then, EMoney marks that this dialog enabled the money menu, and End marks that
		/// ending has begun.
		/// </summary>
		public const int Flag_AutoDestroy = 1 << 0;
		public const int Flag_DelayClick = 1 << 1;
		public const int Flag_EMoney = 1 << 2;
		public const int Flag_End = 1 << 3;
	}
}
