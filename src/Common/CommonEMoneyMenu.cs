/*
 * Runs the electronic-money panel. It has a menu button that opens a brand and operation selection
 * dialog, a deal button that starts a payment or balance inquiry, a reader prompt (Aime) and a
 * loading indicator. mode_ holds the current State and is advanced each Update, and each state has
 * its own _Init and _Proc method. flags_, brandId_, emoneyCredits_ and the open CommonUIEMoney
 * dialog are shared by all these handlers. Update also pulls credit and brand changes from the
 * common EMoney config. mode_ is created at the end of Start, so the Enable and Visible setters
 * need Start to have run first.
 */
using System.Collections.Specialized;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using CardMaker.CHU;
using CardMaker.MAI;
using CardMaker.MU3;
using CardMaker.Common.AM;

namespace CardMaker.Common
{
	public class CommonEMoneyMenu : MonoBehaviour
	{
		[SerializeField]
		private GameObject prefabUIEMoney_;

		[SerializeField]
		private GameObject prefabAime_;

		[SerializeField]
		private GameObject prefabLoading_;

		[SerializeField]
		private MU3UIButton buttonMenu_;

		[SerializeField]
		private MU3UIImageChanger imageMenu_;

		[SerializeField]
		private MU3UIButton buttonDeal_;

		[SerializeField]
		private MU3UIImageChanger imageDeal_;

		[SerializeField]
		private MU3UIImageChanger imageBrandIcon_;

		[SerializeField]
		private TextMeshProUGUI textCredit_;

		[SerializeField]
		private TextMeshProUGUI textPrice_;

		[SerializeField]
		private TextMeshProUGUI textBalance_;

		[SerializeField]
		private Animator animator_;

		[SerializeField]
		private Image inputMask_;

		public const int ButtonMenu_Enable = 0;
		public const int ButtonMenu_Disable = 1;
		public const int ButtonMenu_Close = 2;
		public const int ButtonMenu_Cancel = 3;

		public const int ButtonDeal_Enable = 0;
		public const int ButtonDeal_Disable = 1;

		public const string NodeAimeOn = "Aime_On";
		public const string NodeAimeOff = "Aime_Off";

		/// <summary>
		/// Each constant is a single-bit mask, so indexing the BitVector32 with it reads or writes
		/// one independent boolean.
		/// </summary>
		private const int Flag_Visible = 1;
		private const int Flag_Enable = 2;
		private const int Flag_EnableAime = 4;
		private const int Flag_ShowAime = 8;
		private const int Flag_Loading = 16;
		private const int Flag_InBalance = 32;

		private Mode<CommonEMoneyMenu, State> mode_;
		/// <summary>
		/// Holds the AM credit count last read. Update compares it with the live count to spot
		/// changes.
		/// </summary>
		private int credits_;
		/// <summary>
		/// Holds an index into EMoney.Credits, not a credit count. setCredits turns it into the
		/// displayed amount.
		/// </summary>
		private int emoneyCredits_;
		private EMoney.BrandId brandId_;
		private BitVector32 flags_;
		private CommonUIEMoney commonUIEMoney_;
		private Animator animatorAime_;
		private GameObject gobAimeOn_;
		private GameObject gobAimeOff_;
		private Animator animatorLoading_;

		/// <summary>
		/// Swaps between the balance text and the credit/price pair, and sets the brand icon in
		/// both cases. Flag_InBalance records which view is shown so Canceling_Proc can undo it.
		/// </summary>
		public void setInBalance(bool enable, EMoney.BrandId brandId)
		{
			flags_[Flag_InBalance] = enable;

			if (enable)
			{
				imageBrandIcon_.patternNumber = (int)brandId;
				textCredit_.gameObject.SetActive(false);
				textPrice_.gameObject.SetActive(false);
				textBalance_.gameObject.SetActive(true);
			}
			else
			{
				imageBrandIcon_.patternNumber = (int)brandId;
				textCredit_.gameObject.SetActive(true);
				textPrice_.gameObject.SetActive(true);
				textBalance_.gameObject.SetActive(false);
			}
		}

		public bool Enable
		{
			get
			{
				return flags_[Flag_Enable];
			}
			set
			{
				// Returns early on an unchanged value, so the state reactions below run only on an
				// actual change.
				if (value == flags_[Flag_Enable])
					return;

				EMoney emoney = ContextBase<CommonContext>.Instance.EMoney;

				// Turning on while EMoney is unavailable sends the machine to Disable and leaves
				// the flag off.
				if (value && !emoney.IsAvailable)
				{
					mode_.set(State.Disable);
					return;
				}

				flags_[Flag_Enable] = value;

				// Runs for both on and off. In Idle it revalidates the brand and buttons. An open
				// selection dialog is closed and the state goes back to Idle.
				switch ((State)mode_.get())
				{
					case State.Idle:
						updateBrand();
						updateMenuButtons();
						break;
					case State.Select:
						closeDialog();
						mode_.set(State.Idle);
						break;
					case State.SelectBalance:
						closeDialog();
						mode_.set(State.Idle);

						break;
				}
			}
		}

		public bool EnableDeal
		{
			set
			{
				buttonDeal_.Enable = value;
			}
		}

		public bool Visible
		{
			get
			{
				return flags_[Flag_Visible];
			}
			set
			{
				if (value == flags_[Flag_Visible])
				{
					return;
				}

				if (value && !ContextBase<CommonContext>.Instance.EMoney.IsAvailable)
				{
					mode_.set(State.Disable);
					return;
				}

				flags_[Flag_Visible] = value;
				
				if (value)
				{
					CommonContext commonContext = ContextBase<CommonContext>.Instance;
					// Rebuilds EMoney.Config from the player's last brand and credit. If the
					// config is still invalid, it is reinitialised and the menu's own credit and
					// brand are reset from it.
					updateConfigForLastPlayerSetting();

					if (!commonContext.EMoney.Config.valid_)
					{
						commonContext.EMoney.initConfig();
						resetDefault();
					}

					imageBrandIcon_.patternNumber = (int)brandId_;

					animator_.SetTrigger(CommonStatic.AnimID_In);
				}
				else
				{
					animator_.SetTrigger(CommonStatic.AnimID_Out);
				}

				updateAddableCredits();
			}
		}

		/// <summary>
		/// The argument is an index into EMoney.Credits. The price is CoinsPerCredit × CoinAmount ×
		/// that entry; for example, 100 × 1 × 3 shows ￥300 for 3 CREDIT(S).
		/// </summary>
		public void setCredits(int credits)
		{
			emoneyCredits_ = credits;
			credits = EMoney.Credits[credits];
			Credit credit = ContextBase<CommonContext>.Instance.AMManager.Credit;
			int coinQty = credit.CoinAmount;

			textCredit_.text = string.Format("{0} CREDIT(S)", credits);
			textPrice_.text = string.Format("￥{0}", credit.CoinsPerCredit * coinQty * credits);
		}

		public bool EnableAime
		{
			set
			{
				if (value == flags_[Flag_EnableAime])
				{
					return;
				}

				flags_[Flag_EnableAime] = value;
				
				if (value)
				{
					gobAimeOn_.SetActive(true);
					gobAimeOff_.SetActive(false);
				}
				else
				{
					gobAimeOn_.SetActive(false);
					gobAimeOff_.SetActive(true);
				}
			}
		}

		public bool ShowAime
		{
			set
			{
				if (value == flags_[Flag_ShowAime])
				{
					return;
				}

				flags_[Flag_ShowAime] = value;

				if (value)
				{
					animatorAime_.SetTrigger(CommonStatic.AnimID_In);
				}
				else
				{
					animatorAime_.SetTrigger(CommonStatic.AnimID_Out);
				}
			}
		}

		public bool EnableLoading
		{
			set
			{
				if (value == flags_[Flag_Loading])
				{
					return;
				}

				if (value)
				{
					// Created on first use and reused after that. Idle_Init destroys it, so the
					// next load creates it again.
					if (null == animatorLoading_)
						animatorLoading_ = Utility.Instantiate(prefabLoading_, transform, null).GetComponent<Animator>();

					animatorLoading_.SetTrigger(CommonStatic.AnimID_In);
				}
				else
				{
					if (null != animatorLoading_)
						animatorLoading_.SetTrigger(CommonStatic.AnimID_Out);
				}
			}
		}

		/// <summary>
		/// Uses the first game context that exists, checked in the order MU3, CHU, MAI. With none,
		/// get returns 0 and set does nothing.
		/// </summary>
		public int LastEmoneyBrand
		{
			get
			{
				int lastEmoneyBrand = 0;

				if (MU3Context.Exists)
					lastEmoneyBrand = MU3Context.Instance.LastEmoneyBrand;
				else if (CHUContext.Exists)
					lastEmoneyBrand = CHUContext.Instance.LastEmoneyBrand;
				else if (MAIContext.Exists)
					lastEmoneyBrand = MAIContext.Instance.LastEmoneyBrand;

				return lastEmoneyBrand;
			}
			set
			{
				if (MU3Context.Exists)
					MU3Context.Instance.LastEmoneyBrand = value;
				else if (CHUContext.Exists)
					CHUContext.Instance.LastEmoneyBrand = value;
				else if (MAIContext.Exists)
					MAIContext.Instance.LastEmoneyBrand = value;
			}
		}

		/// <summary>
		/// Holds a credit amount, not a table index. It defaults to 1, and any stored value of zero
		/// or less is raised to 1.
		/// </summary>
		public int LastEmoneyCredit
		{
			get
			{
				int lastEmoneyCredit = 1;

				if (MU3Context.Exists)
					lastEmoneyCredit = MU3Context.Instance.LastEmoneyCredit;
				else if (CHUContext.Exists)
					lastEmoneyCredit = CHUContext.Instance.LastEmoneyCredit;
				else if (MAIContext.Exists)
					lastEmoneyCredit = MAIContext.Instance.LastEmoneyCredit;

				if (lastEmoneyCredit <= 0)
					lastEmoneyCredit = 1;

				return lastEmoneyCredit;
			}
			set
			{
				if (MU3Context.Exists)
					MU3Context.Instance.LastEmoneyCredit= value;
				else if (CHUContext.Exists)
					CHUContext.Instance.LastEmoneyCredit = value;
				else if (MAIContext.Exists)
					MAIContext.Instance.LastEmoneyCredit = value;
			}
		}

		/// <summary>
		/// Takes the credit index and brand from the common EMoney config, or index 0 and None when
		/// no common context exists. A None brand is drawn as the Nanaco icon so the image has a
		/// pattern to show.
		/// </summary>
		public void resetDefault()
		{
			if(ContextBase<CommonContext>.Exists)
			{
				var commonContext = ContextBase<CommonContext>.Instance;

				this.setCredits(commonContext.EMoney.Config.credits_);
				brandId_ = commonContext.EMoney.Config.brand_;
			}
			else
			{
				this.setCredits(0);
				brandId_ = EMoney.BrandId.None;
			}

			var imageBrand = brandId_;
			if (imageBrand == EMoney.BrandId.None)
				imageBrand = EMoney.BrandId.Nanaco;

			imageBrandIcon_.patternNumber = (int)imageBrand;
		}

		void Start()
		{
			// The Aime prefab and its on/off child nodes must exist before EnableAime is first
			// used. mode_ is created last, after the button handlers are attached.
			flags_ = new BitVector32();
			resetDefault();
			flags_[Flag_Visible] = false;
			flags_[Flag_Enable] = false;
			EnableMenuButton = false;
			EnableDealButton = false;
			setInBalance(false, brandId_);
			animatorAime_ = Utility.Instantiate(prefabAime_, transform, null).GetComponent<Animator>();
			gobAimeOn_ = Utility.findChildRecursive(animatorAime_.transform, NodeAimeOn).gameObject;
			gobAimeOff_ = Utility.findChildRecursive(animatorAime_.transform, NodeAimeOff).gameObject;

			buttonMenu_.OnClick = onClickEMoneyMenu;
			buttonDeal_.OnClick = onClickDeal;
			mode_ = new Mode<CommonEMoneyMenu, State>(this);
		}

		/// <summary>
		/// Each frame, a changed credit index is redrawn through setCredits. A changed brand is
		/// copied but not redrawn here. Only then is the state machine advanced.
		/// </summary>
		void Update()
		{
			if (ContextBase<CommonContext>.Exists)
			{
				CommonContext commonContext = ContextBase<CommonContext>.Instance;
				int commonCredits = commonContext.AMManager.Credit.Count;

				if (credits_ != commonCredits)
				{
					updateAddableCredits();
				}

				EMoney.EConfig emoneyConfig = commonContext.EMoney.Config;

				if (emoneyConfig.credits_ != emoneyCredits_)
				{
					setCredits(emoneyConfig.credits_);
				}

				if (emoneyConfig.brand_ != brandId_)
				{
					brandId_ = emoneyConfig.brand_;
				}
			}

			mode_.update();
		}

		void OnDestroy()
		{
			Utility.destroyGameObject(ref commonUIEMoney_);
		}

		void updateAddableCredits()
		{
			if (ContextBase<CommonContext>.Exists)
			{
				CommonContext commonContext = ContextBase<CommonContext>.Instance;
				Credit credit = commonContext.AMManager.Credit;
				credits_ = credit.Count;
			}
			else
			{
				credits_ = 0;
			}
		}

		/// <summary>
		/// Ends the dialog through its own end() and drops the reference, rather than destroying
		/// the object directly.
		/// </summary>
		void closeDialog()
		{
			if (null != commonUIEMoney_)
			{
				commonUIEMoney_.end();
				commonUIEMoney_ = null;
			}
		}

		/// <summary>
		/// From Idle it opens the dialog, only when the daemon allows deals and no dialog is open.
		/// From the selection states it closes the dialog. During Pay or Balance it moves to
		/// Canceling, and in Canceling it sends the cancel request again.
		/// </summary>
		void onClickEMoneyMenu(MU3UIButton button)
		{
			switch ((State)mode_.get())
			{
				case State.Idle:
					if (!AMDaemon.EMoney.Operation.CanOperateDeal)
						return;

					if (null != commonUIEMoney_)
						return;

					GameObject gob = Utility.Instantiate(prefabUIEMoney_, transform.parent, null);
					// Making it the first sibling under the shared parent draws the dialog behind
					// this menu.
					gob.transform.SetAsFirstSibling();
					commonUIEMoney_ = gob.GetComponent<CommonUIEMoney>();
					commonUIEMoney_.initialize(0, brandId_);
					mode_.set(State.Select);
					break;
				case State.Select:
					closeDialog();
					mode_.set(State.Idle);
					break;
				case State.SelectBalance:
					closeDialog();
					mode_.set(State.Idle);
					break;
				case State.Pay:
				case State.Balance:
					mode_.set(State.Canceling);
					break;
				case State.Canceling:
					Canceling_Init();
					break;
			}
		}

		/// <summary>
		/// Idle and Select go straight to Pay. SelectBalance follows the dialog's chosen operation,
		/// falling back to Idle for any other value. Clicks in every other state are ignored.
		/// </summary>
		void onClickDeal(MU3UIButton button)
		{
			switch ((State)mode_.get())
			{
				case State.Idle:
				case State.Select:
					closeDialog();
					mode_.set(State.Pay);
					break;
				case State.SelectBalance:
					if(null == commonUIEMoney_)
					{
						mode_.set(State.Pay);
					}
					else
					{
						switch(commonUIEMoney_.SelectedOperation)
						{
							case CommonUIEMoney.Operation.Pay:
								mode_.set(State.Pay);
								break;
							case CommonUIEMoney.Operation.Balance:
								mode_.set(State.Balance);
								break;
							default:
								mode_.set(State.Idle);
								break;
						}

						// Closed only after SelectedOperation has been read, because closeDialog
						// clears the reference.
						closeDialog();
					}
					break;
			}
		}

		/// <summary>
		/// Converts the brand to the daemon's ID space and asks the daemon config which brand to
		/// use. If that differs, the menu adopts it, writes it to the config and redraws the icon.
		/// </summary>
		void updateBrand()
		{
			var emoney = ContextBase<CommonContext>.Instance.EMoney;
			int daemonBrand = EMoney.toDaemonBrandId(brandId_);
			var next = EMoney.toGameBrandId(emoney.checkDaemonBrandConfig(daemonBrand));

			if (brandId_ != next)
			{
				brandId_ = next;
				emoney.updateConfig(brandId_);
				imageBrandIcon_.patternNumber = (int)brandId_;
			}
		}
		
		/// <summary>
		/// Maps the saved credit amount to its table index; an unknown amount maps to 0. If
		/// CoinsPerCredit × entry × CoinAmount exceeds 500, the index falls back to 0. For example,
		/// 100 × 6 × 1 = 600 gives index 0.
		/// </summary>
		void updateConfigForLastPlayerSetting()
		{
			var commonContext = ContextBase<CommonContext>.Instance;
			var tempBrand = LastEmoneyBrand;
			brandId_ = (EMoney.BrandId)tempBrand;
			int tempCredit = GetEMoneyCreditIndex(LastEmoneyCredit);

			int daemonBrand = EMoney.toDaemonBrandId(brandId_);

			bool flag = commonContext.EMoney.isAvalilable(daemonBrand);

			Credit credit = ContextBase<CommonContext>.Instance.AMManager.Credit;
			int coinQty = credit.CoinAmount;
			int selectedMonyPrice = credit.CoinsPerCredit * EMoney.Credits[tempCredit] * coinQty;

			if (selectedMonyPrice > 500)
			{
				tempCredit = 0;
			}
			commonContext.EMoney.Config = new EMoney.EConfig(tempCredit, flag, brandId_);
		}

		/// <summary>
		/// Linear search that returns the first index whose entry equals money, or 0 when none
		/// does.
		/// </summary>
		int GetEMoneyCreditIndex(int money)
		{
			int result = 0;

			for (int i = 0; i < EMoney.Credits.Length; ++i)
			{
				if (EMoney.Credits[i] == money)
				{
					result = i;
					break;
				}
			}

			return result;
		}

		bool EnableMenuButton
		{
			set
			{
				if (value)
				{
					buttonMenu_.Enable = true;
					imageMenu_.patternNumber = ButtonMenu_Enable;
				}
				else
				{
					buttonMenu_.Enable = false;
					imageMenu_.patternNumber = ButtonMenu_Disable;
				}
			}
		}

		bool EnableDealButton
		{
			set
			{
				if (value)
				{
					buttonDeal_.Enable = true;
					imageDeal_.patternNumber = ButtonDeal_Enable;
				}
				else
				{
					buttonDeal_.Enable = false;
					imageDeal_.patternNumber = ButtonDeal_Disable;
				}
			}
		}

		/// <summary>
		/// true checks payment: the icon is shown and deal needs the brand to be payable. false
		/// checks balance: the icon and deal both follow balance availability. Everything is off
		/// when the menu is disabled or no common context exists.
		/// </summary>
		void updateDealButton(bool payment)
		{
			if (flags_[Flag_Enable] && ContextBase<CommonContext>.Exists)
			{
				var emoney = ContextBase<CommonContext>.Instance.EMoney;
				int daemonBrand = EMoney.toDaemonBrandId(brandId_);
				bool enableOperation = emoney.CanOperateDeal;

				if(payment)
				{
					imageBrandIcon_.gameObject.SetActive(true);
					EnableDealButton = enableOperation && emoney.isAvalilable(daemonBrand);
				}
				else
				{
					var enable = enableOperation && emoney.isAvalilableBalance(daemonBrand);
					imageBrandIcon_.gameObject.SetActive(enable);
					EnableDealButton = enable;
				}
			}
			else
			{
				EnableDealButton = false;
			}
		}

		/// <summary>
		/// The menu button becomes Cancel while EMoney reports a cancellable operation. Otherwise
		/// it is disabled.
		/// </summary>
		void updateCancelButton()
		{
			if (ContextBase<CommonContext>.Exists)
			{
				var eMoney = ContextBase<CommonContext>.Instance.EMoney;

				if (eMoney.IsCancellable)
				{
					buttonMenu_.Enable = true;
					imageMenu_.patternNumber = ButtonMenu_Cancel;
					return;
				}
			}

			buttonMenu_.Enable = false;
			imageMenu_.patternNumber = ButtonMenu_Disable;
		}

		/// <summary>
		/// The menu button follows CanOperateDeal. The deal button also needs the current brand to
		/// be available.
		/// </summary>
		void updateMenuButtons()
		{
			if (flags_[Flag_Enable] && ContextBase<CommonContext>.Exists)
			{
				var emoney = ContextBase<CommonContext>.Instance.EMoney;
				bool enableOperation = emoney.CanOperateDeal;
				EnableMenuButton = enableOperation;
				int daemonBrand = EMoney.toDaemonBrandId(brandId_);
				EnableDealButton = enableOperation && emoney.isAvalilable(daemonBrand);
			}
			else
			{
				EnableMenuButton = false;
				EnableDealButton = false;
			}
		}

		/// <summary>
		/// Removes the loading animator and the reader prompt, clears the input mask, revalidates
		/// the brand, restores the credit/price view and refreshes the deal button.
		/// </summary>
		void Idle_Init()
		{
			Utility.destroyGameObject(ref animatorLoading_);
			EnableAime = false;
			ShowAime = false;
			flags_[Flag_Loading] = false;
			inputMask_.enabled = false;
			updateBrand();
			setInBalance(false, brandId_);
			updateDealButton(true);
		}

		/// <summary>
		/// Checks availability every frame, so the panel drops to Disable as soon as EMoney goes
		/// away.
		/// </summary>
		void Idle_Proc()
		{
			var emoney = ContextBase<CommonContext>.Instance.EMoney;

			if (!emoney.IsAvailable)
			{
				mode_.set(State.Disable);
				return;
			}

			updateMenuButtons();
		}

		void Select_Init()
		{
			buttonMenu_.Enable = true;

			imageMenu_.patternNumber = ButtonMenu_Close;

			inputMask_.enabled = false;
		}

		/// <summary>
		/// If the dialog has gone, the state returns to Idle. Once the dialog ends, its brand is
		/// adopted and the state moves to Pay or Balance. Entering balance-brand selection switches
		/// to SelectBalance.
		/// </summary>
		void Select_Proc()
		{
			if(null == commonUIEMoney_)
			{
				mode_.set(State.Idle);
				return;
			}

			if(commonUIEMoney_.IsEnd)
			{
				brandId_ = commonUIEMoney_.SelectedBrand;

				switch(commonUIEMoney_.SelectedOperation)
				{
					case CommonUIEMoney.Operation.Pay:
						mode_.set(State.Pay);
						break;
					case CommonUIEMoney.Operation.Balance:
						mode_.set(State.Balance);
						break;
				}
			}
			else if(commonUIEMoney_.IsSelectBalanceBrand)
			{
				mode_.set(State.SelectBalance);
			}
			else
			{
				updateDealButton(true);
			}
		}

		void SelectBalance_Init()
		{
			buttonMenu_.Enable = true;
			imageMenu_.patternNumber = ButtonMenu_Close;
			inputMask_.enabled = false;
			updateDealButton(false);
			// Reads the dialog directly. This state is entered from Select_Proc only while the
			// dialog exists.
			setInBalance(true, commonUIEMoney_.SelectedBrand);
		}

		void SelectBalance_Proc()
		{
			if (null == commonUIEMoney_)
			{
				mode_.set(State.Idle);
				return;
			}

			if (commonUIEMoney_.IsEnd)
			{
				brandId_ = commonUIEMoney_.SelectedBrand;

				switch (commonUIEMoney_.SelectedOperation)
				{
					case CommonUIEMoney.Operation.Pay:
						mode_.set(State.Pay);
						break;
					case CommonUIEMoney.Operation.Balance:
						mode_.set(State.Balance);
						break;
				}
			}
			else
			{
				updateDealButton(false);
			}
		}

		/// <summary>
		/// Starts the payment with input masked and the reader prompt shown. It also saves the
		/// brand and credit amount as the player's last settings before destroying the dialog.
		/// </summary>
		void Pay_Init()
		{
			updateCancelButton();
			buttonDeal_.Enable = false;
			imageDeal_.patternNumber = ButtonDeal_Disable;
			imageBrandIcon_.patternNumber = (int)brandId_;
			ShowAime = true;
			EnableAime = true;
			inputMask_.enabled = true;
			EMoney eMoney = ContextBase<CommonContext>.Instance.EMoney;
			eMoney.pay();

			LastEmoneyBrand = (int)brandId_;

			// Keeps the lookup inside the table. With 5 entries, an index of 7 becomes 4.
			if (emoneyCredits_ >= EMoney.Credits.Length)
			{
				emoneyCredits_ = EMoney.Credits.Length - 1;
			}

			LastEmoneyCredit = EMoney.Credits[emoneyCredits_];

			Utility.destroyGameObject(ref commonUIEMoney_);
		}

		/// <summary>
		/// Follows the EMoney status. Idle ends the transaction and returns to Idle, Operating
		/// shows loading, and Wating shows the reader prompt.
		/// </summary>
		void Pay_Proc()
		{
			updateCancelButton();
			EMoney eMoney = ContextBase<CommonContext>.Instance.EMoney;
			var status = eMoney.getStatus();

			switch (status)
			{
				case EMoney.Status.Idle:
					mode_.set(State.Idle);
					break;
				case EMoney.Status.Operating:
					EnableAime = false;
					EnableLoading = true;
					break;
				case EMoney.Status.Wating:
					EnableAime = true;
					EnableLoading = false;
					break;
			}
		}

		void Balance_Init()
		{
			updateCancelButton();
			buttonDeal_.Enable = false;
			imageDeal_.patternNumber = ButtonDeal_Disable;
			ShowAime = true;
			EnableAime = true;
			closeDialog();
			inputMask_.enabled = true;
			EMoney eMoney = ContextBase<CommonContext>.Instance.EMoney;
			eMoney.requestBalance();
			// Switches to the balance text for the brand in use while the inquiry runs.
			setInBalance(true, brandId_);
		}

		void Balance_Proc()
		{
			updateCancelButton();
			EMoney eMoney = ContextBase<CommonContext>.Instance.EMoney;
			var status = eMoney.getStatus();

			switch (status)
			{
				case EMoney.Status.Idle:
					setInBalance(false, brandId_);
					mode_.set(State.Idle);
					break;
				case EMoney.Status.Operating:
					EnableAime = false;
					EnableLoading = true;
					break;
				case EMoney.Status.Wating:
					EnableAime = true;
					EnableLoading = false;
					break;
			}
		}

		/// <summary>
		/// Locks both buttons, asks EMoney to cancel and destroys the dialog. Canceling_Proc may
		/// turn the menu back into a Cancel button on the next frame.
		/// </summary>
		void Canceling_Init()
		{
			buttonMenu_.Enable = false;
			imageMenu_.patternNumber = ButtonMenu_Disable;
			buttonDeal_.Enable = false;
			imageDeal_.patternNumber = ButtonDeal_Disable;
			ShowAime = true;
			EnableAime = false;
			inputMask_.enabled = true;
			EMoney eMoney = ContextBase<CommonContext>.Instance.EMoney;
			eMoney.requestCancel();
			Utility.destroyGameObject(ref commonUIEMoney_);
		}

		void Canceling_Proc()
		{
			updateCancelButton();
			EMoney eMoney = ContextBase<CommonContext>.Instance.EMoney;
			var status = eMoney.getStatus();

			switch (status)
			{
				case EMoney.Status.Idle:
					// The credit/price view is restored only if the balance view was showing when
					// the cancel began.
					if (flags_[Flag_InBalance])
						setInBalance(false, brandId_);

					mode_.set(State.Idle);
					break;
				case EMoney.Status.Operating:
					EnableAime = false;
					EnableLoading = true;
					break;
				case EMoney.Status.Wating:
					EnableAime = true;
					EnableLoading = false;
					break;
			}
		}

		/// <summary>
		/// Clears the buttons, mask and dialog, then turns off Enable and Visible through their
		/// setters so the Out animation plays.
		/// </summary>
		void Disable_Init()
		{
			buttonMenu_.Enable = false;
			imageMenu_.patternNumber = ButtonMenu_Disable;
			buttonDeal_.Enable = false;
			imageDeal_.patternNumber = ButtonDeal_Disable;
			inputMask_.enabled = false;
			Utility.destroyGameObject(ref commonUIEMoney_);
			Enable = false;
			Visible = false;
		}

		/// <summary>
		/// Returns to Idle once EMoney is available again. Until then updateMenuButtons keeps both
		/// buttons off while the Enable flag is cleared.
		/// </summary>
		void Disable_Proc()
		{
			var emoney = ContextBase<CommonContext>.Instance.EMoney;

			if (emoney.IsAvailable)
			{
				mode_.set(State.Idle);
				return;
			}

			updateMenuButtons();
		}

		enum State
		{
			Idle,
			Select,
			SelectBalance,
			Pay,
			Balance,
			Canceling,
			Disable
		}
    }
}
