/*
 * Shows a panel for buying credits or checking a balance with EMoney. The user picks a credit
 * amount and then a brand to pay with, or presses the balance button and picks a brand that has a
 * balance. mode_ is advanced each frame in Update, and the _Init and _Proc methods named after
 * each State hold that state's entry work and per-frame work. Each choice is written back into the
 * EMoney Config before the panel moves on. After a brand is picked it plays out and reports IsEnd.
 * Calling end() plays it out again and destroys the object.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace CardMaker.Common {
	public class CommonUIEMoney : MonoBehaviour {
		public enum State {
			Init,
			SelectAmount,
			SelectBrandPay,
			SelectBrandBalance,
			WaitEnd,
			End,
			EndToDestroy,
		};
		public enum Operation {
			Pay,
			Balance,
		};

		[SerializeField] private GameObject prefabCreditDemand_;
		[SerializeField] private GameObject prefabBrandIcon_;
		[SerializeField] private Animator animator_;
		[SerializeField] private Transform[] transCredits_;
		[SerializeField] private Transform[] transBrands_;
		[SerializeField] private Image imageBaseGreen_;
		[SerializeField] private Image imageBaseBlue_;
		[SerializeField] private GameObject rootCreditButtons_;
		[SerializeField] private GameObject rootBrandButtons_;
		[SerializeField] private MU3UIButton buttonBalance_;

		Mode<CommonUIEMoney, State> mode_;
		int maxCreditsAmountCount_;
		struct Brand {
			public EMoney.BrandId id_;
			public MU3UIButton icon_;
		};
		int brandCount_;
		int selectedAmount_;
		EMoney.BrandId selectedBrand_;
		MU3UIButton[] amount_;
		Brand[] brands_;

		/// <summary>
		/// Resets the operation to Pay, shows the blue base and the balance button, and seeds the
		/// previously chosen amount index and brand.
		/// </summary>
		public void initialize(int selectedAmount, EMoney.BrandId selectedBrand) {
			SelectedOperation = Operation.Pay;
			selectedAmount_ = selectedAmount;
			selectedBrand_ = selectedBrand;
			buttonBalance_.OnClick = onClickBalance;
			imageBaseBlue_.color = Color.white;
			imageBaseGreen_.color = new Color(1, 1, 1, 0);
			buttonBalance_.gameObject.SetActive(true);
		}

		public bool IsEnd { get { return (State.End == (State)mode_.get()); } }
		public bool IsSelectBalanceBrand { get { return State.SelectBrandBalance == (State)mode_.get(); } }
		public Operation SelectedOperation { get; set; }
		public int SelectedAmount { get { return selectedAmount_; } }
		public EMoney.BrandId SelectedBrand { get { return selectedBrand_; } }

		/// <summary>
		/// Destruction happens only after the Out animation finishes, or at once if the animator
		/// was never initialized.
		/// </summary>
		public void end() {
			mode_.set(State.EndToDestroy);
		}

		void Awake() {
			CommonContext context = ContextBase<CommonContext>.Instance;
			AM.Credit amCredit = context.AMManager.Credit;

			// Counts how many leading EMoney.Credits entries cost no more than 500 when priced as
			// CoinsPerCredit × credits × CoinAmount. The loop stops at the first entry that costs
			// more. For example, with 1 coin per credit, an amount of 100 and entries 1, 3, 5, 10,
			// the prices are 100, 300, 500 and 1000, giving 3.
			maxCreditsAmountCount_ = 0;
			int coin = amCredit.CoinAmount;
			for (int i = 0; i < EMoney.Credits.Length; i++) {
				int amount = amCredit.CoinsPerCredit * EMoney.Credits[i] * coin;
				if (500 < amount) {
					break;
				}
				maxCreditsAmountCount_++;
			}

			mode_ = new Mode<CommonUIEMoney, State>(this);
		}

		void Update() {
			mode_.update();
		}

		void onClickAmount(int index) {
			// Clicks are ignored outside SelectAmount. An entry whose coin cost exceeds
			// AddableCoin is also ignored.
			if (State.SelectAmount != (State)mode_.get()) {
				return;
			}

			AM.Credit credit = ContextBase<CommonContext>.Instance.AMManager.Credit;
			int cpc = credit.CoinsPerCredit;
			int coins = EMoney.Credits[index] * cpc;
			if (credit.AddableCoin < coins) {
				return;
			}

			// Stores the index into EMoney.Credits, not the credit count itself.
			selectedAmount_ = index;
			updateEMoneyAmount();
			mode_.set(State.SelectBrandPay);
		}

		void createAmount() {
			// Without a live, authenticated EMoney service the amount buttons are destroyed and
			// nothing is shown.
			if (!AMDaemon.EMoney.IsServiceAlive || !AMDaemon.EMoney.IsAuthCompleted) {
				clearAmount();
				return;
			}

			CommonContext context = ContextBase<CommonContext>.Instance;
			AM.Credit credit = context.AMManager.Credit;
			// Buttons are built only once. Later calls only refresh which buttons are enabled.
			if (amount_ == null) {
				amount_ = new MU3UIButton[maxCreditsAmountCount_];
				int coin = credit.CoinAmount;
				for (int i = 0; i < maxCreditsAmountCount_; i++) {
					GameObject obj = Utility.Instantiate(prefabCreditDemand_, transCredits_[i]);
					Transform trans = obj.transform;
					TextMeshProUGUI creditText = Utility.findChildRecursive<TextMeshProUGUI>(trans, "TXT_Credit_00");
					TextMeshProUGUI priceText = Utility.findChildRecursive<TextMeshProUGUI>(trans, "TXT_Credit_02");
					creditText.text = EMoney.Credits[i].ToString();
					priceText.text = string.Format("￥{0}", credit.CoinsPerCredit * EMoney.Credits[i] * coin);
					amount_[i] = obj.GetComponent<MU3UIButton>();
					// A copy of i is captured so each button reports its own slot rather than the
					// loop's final value.
					int index = i;
					amount_[i].OnClick = (MU3UIButton button) => { onClickAmount(index); };
				}

				// Slots beyond the affordable count are hidden.
				for (int i = maxCreditsAmountCount_; i < EMoney.Credits.Length; i++) {
					transCredits_[i].gameObject.SetActive(false);
				}
			}

			for (int i = 0; i < maxCreditsAmountCount_; i++) {
				int coins = credit.CoinsPerCredit * EMoney.Credits[i];
				amount_[i].ForceEnable = (coins <= credit.AddableCoin);
				// If the remembered amount's button is disabled, the selection falls back to the
				// first entry.
				if (selectedAmount_ == i && !amount_[i].Enable) {
					selectedAmount_ = 0;
				}
			}
		}

		void clearAmount() {
			if (amount_ == null) {
				return;
			}

			for (int i = 0; i < amount_.Length; i++) {
				Utility.destroyGameObject(ref amount_[i]);
			}
			amount_ = null;
		}

		void onClickBrandIcon(EMoney.BrandId brand) {
			// Only the two brand-selection states accept a brand. Any other state returns before
			// the move to WaitEnd.
			switch ((State)mode_.get()) {
			case State.SelectBrandPay:
			case State.SelectBrandBalance:
				selectedBrand_ = brand;
				updateEMoneyBrand();
				break;

			default:
				return;
			}

			mode_.set(State.WaitEnd);
		}

		void onClickBrandButton(MU3UIButton button) {
			// Maps the clicked button back to its brand id with a linear search over the created
			// icons.
			for (int i = 0; i < brandCount_; i++) {
				if (brands_[i].icon_ == button) {
					onClickBrandIcon(brands_[i].id_);
					return;
				}
			}
		}

		int getNumBrands(bool payment) {
			// Payment can use every available brand. A balance check counts only brands with
			// HasBalance.
			if (payment) {
				return AMDaemon.EMoney.AvailableBrandCount;
			} else {
				int balanceBrandCount = 0;
				int brandCount = AMDaemon.EMoney.AvailableBrandCount;
				for (int i = 0; i < brandCount; i++) {
					if (!AMDaemon.EMoney.AvailableBrands[i].HasBalance) {
						continue;
					}
					balanceBrandCount++;
				}
				return balanceBrandCount;
			}
		}

		void createBrandIcons(bool payment) {
			// Old icons are always destroyed first. Without authentication the method leaves no
			// icons, and brandCount_ stays 0.
			clearBrands();
			if (!AMDaemon.EMoney.IsAuthCompleted) {
				return;
			}
			brandCount_ = getNumBrands(payment);
			// Capped to the number of slots; brand is incremented per listed brand, so the loop
			// stops once every slot is filled.
			brandCount_ = Mathf.Min(brandCount_, transBrands_.Length);
			brands_ = new Brand[brandCount_];
			int count = AMDaemon.EMoney.AvailableBrandCount;
			int brand = 0;
			for (int i = 0; i < count; i++) {
				if (brandCount_ <= brand) {
					break;
				}
				AMDaemon.EMoneyBrand availableBrand = AMDaemon.EMoney.AvailableBrands[i];
				if (!payment && !availableBrand.HasBalance) {
					continue;
				}
				GameObject obj = Utility.Instantiate(prefabBrandIcon_, transBrands_[brand]);
				MU3UIImageChanger image = Utility.findChildRecursive<MU3UIImageChanger>(obj.transform, "PAT_Brand_Icon");
				// The platform brand id is converted once, and the result serves both as the icon
				// pattern and as the stored id.
				EMoney.BrandId gameIndex = EMoney.toGameBrandId((int)availableBrand.Id);
				image.patternNumber = (int)gameIndex;
				brands_[brand].id_ = gameIndex;
				brands_[brand].icon_ = obj.GetComponent<MU3UIButton>();
				brands_[brand].icon_.OnClick = onClickBrandButton;
				brand++;
			}

			for (int i = brandCount_; i < transBrands_.Length; i++) {
				transBrands_[i].gameObject.SetActive(false);
			}
		}

		void clearBrands() {
			if (brands_ == null) {
				return;
			}
			for (int i = 0; i < brands_.Length; i++) {
				Utility.destroyGameObject(ref brands_[i].icon_);
			}
			brands_ = null;
			brandCount_ = 0;
		}

		void setButtons() {
			// Refreshes button states and then fires entry animations. The balance flow adds the
			// Green trigger on top of In1.
			updateButtons();
			switch ((State)mode_.get()) {
			case State.SelectAmount:
				break;

			case State.SelectBrandPay:
				animator_.SetTrigger(CommonStatic.AnimID_In1);
				break;
			case State.SelectBrandBalance:
				animator_.SetTrigger(CommonStatic.AnimID_In1);
				animator_.SetTrigger(CommonStatic.AnimID_Green);
				break;
			}
		}

		void updateButtons() {
			CommonContext context = ContextBase<CommonContext>.Instance;
			switch ((State)mode_.get()) {
			case State.SelectAmount:
				AM.Credit credit = context.AMManager.Credit;
				int cpc = credit.CoinsPerCredit;
				// The amount check uses credits × CoinsPerCredit against AddableCoin, the same
				// rule as onClickAmount. The balance button appears only if at least one brand has
				// a balance.
				for (int i = 0; amount_ != null && i < maxCreditsAmountCount_; i++) {
					int coins = EMoney.Credits[i] * cpc;
					amount_[i].Enable = (coins <= credit.AddableCoin);
				}
				for (int i = 0; i < brandCount_; i++) {
					brands_[i].icon_.Enable = false;
				}
				int numBrands = getNumBrands(false);
				buttonBalance_.gameObject.SetActive(0 < numBrands);
				break;

			case State.SelectBrandPay:
				for (int i = 0; i < maxCreditsAmountCount_; i++) {
					amount_[i].Enable = false;
				}
				for (int i = 0; i < brandCount_; i++) {
					brands_[i].icon_.Enable = true;
				}
				buttonBalance_.gameObject.SetActive(false);
				break;

			case State.SelectBrandBalance:
				for (int i = 0; i < maxCreditsAmountCount_; i++) {
					amount_[i].Enable = false;
				}
				for (int i = 0; i < brandCount_; i++) {
					brands_[i].icon_.Enable = true;
				}
				buttonBalance_.gameObject.SetActive(false);
				break;

			case State.WaitEnd:
			// Once a choice is made, every button is disabled, including the balance button.
			case State.EndToDestroy:
				if(amount_ != null) {
					for(int i = 0; i < maxCreditsAmountCount_; i++) {
						amount_[i].Enable = false;
					}
				}
				if(brands_ != null) {
					for(int i = 0; i < brandCount_; i++) {
						brands_[i].icon_.Enable = false;
					}
				}
				buttonBalance_.Enable = false;
				break;
			}
		}

		void onClickBalance(MU3UIButton button) {
			if (State.SelectAmount != (State)mode_.get()) {
				return;
			}
			mode_.set(State.SelectBrandBalance);
		}

		void updateEMoneyAmount() {
			CommonContext context = ContextBase<CommonContext>.Instance;
			// Config is read, changed and assigned back. The assignment stores the change even
			// when Config hands out a copy.
			var eMoney = context.EMoney;
			var config = eMoney.Config;
			config.credits_ = SelectedAmount;
			eMoney.Config = config;
		}

		void updateEMoneyBrand() {
			CommonContext context = ContextBase<CommonContext>.Instance;
			var eMoney = context.EMoney;
			var config = eMoney.Config;
			config.brand_ = SelectedBrand;
			eMoney.Config = config;
		}
		void Init_Init() {
			// Image components on the slot transforms are turned off before the buttons are
			// created.
			for (int i = 0; i < transCredits_.Length; i++) {
				Utility.disableImageComponent(transCredits_[i]);
			}
			for (int i = 0; i < transBrands_.Length; i++) {
				Utility.disableImageComponent(transBrands_[i]);
			}
			createAmount();

			animator_.SetTrigger(CommonStatic.AnimID_In);
			mode_.set(State.SelectAmount);
		}

		IEnumerator waitLoop(GameObject on, GameObject off) {
			// Both roots stay active during the transition. The outgoing one is hidden only once
			// the animator has reached Loop and finished one pass of it.
			AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
			on.SetActive(true);
			off.SetActive(true);
			while (stateInfo.shortNameHash != CommonStatic.AnimID_Loop || stateInfo.normalizedTime < 1) {
				yield return null;
				stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
			}
			off.SetActive(false);
		}

		void SelectAmount_Init() {
			createAmount();

			setButtons();

			StartCoroutine(waitLoop(rootCreditButtons_, rootBrandButtons_));
		}

		void SelectAmount_Proc() {
			updateButtons();
		}

		void SelectBrandPay_Init() {
			createBrandIcons(true);

			setButtons();

			StartCoroutine(waitLoop(rootBrandButtons_, rootCreditButtons_));
		}

		void SelectBrandPay_Proc() {
			updateButtons();
		}

		void SelectBrandBalance_Init() {
			// Marks the flow as a balance check; initialize sets it back to Pay.
			SelectedOperation = Operation.Balance;
			createBrandIcons(false);

			setButtons();

			StartCoroutine(waitLoop(rootBrandButtons_, rootCreditButtons_));
		}

		void SelectBrandBalance_Proc() {
			updateButtons();
		}

		void WaitEnd_Init() {
			setButtons();
			animator_.SetTrigger(CommonStatic.AnimID_Out);
		}

		void WaitEnd_Proc() {
			AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
			// IsEnd becomes true only after the Out animation has played through once.
			if (stateInfo.shortNameHash == CommonStatic.AnimID_Out && 1 <= stateInfo.normalizedTime) {
				mode_.set(State.End);
			}
		}

		void EndToDestroy_Init() {
			setButtons();
			// In is triggered before Out so the panel plays out from whatever point it is in.
			if (animator_.isInitialized) {
				animator_.SetTrigger(CommonStatic.AnimID_In);
				animator_.SetTrigger(CommonStatic.AnimID_Out);
			} else {
				Destroy(gameObject);
			}
		}

		void EndToDestroy_Proc() {
			AnimatorStateInfo stateInfo = animator_.GetCurrentAnimatorStateInfo(0);
			if (stateInfo.shortNameHash == CommonStatic.AnimID_Out && 1 <= stateInfo.normalizedTime) {
				Destroy(gameObject);
			}
		}
	}
}
