/*
 * Shows the cards of one gacha in a scrolling card list, either as a plain browse view or, when
 * opened from the select-gacha button, as a picker that chooses one card. initializePage stores
 * the gacha list and calls create, which sorts and filters the cards, builds the list entries, and
 * fills the banner, title and end date. It then creates the close button and a hidden card view
 * that the confirm dialog reuses. Start, IsInteractable and the tap handlers only react while the
 * animator is in its loop state. In select mode, closing opens a confirm dialog; its first button
 * reports the chosen card to onClose_ before the out animation plays and wait destroys the object.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using TMPro;
using UnityEngine;
using UnityEngine.UI;

using CardMaker.Common;
using CardMaker.MU3;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
    public class MU3UIGachaCardListDialog : MU3UICardList
    {
        #region Serialize
        [SerializeField]
        private GameObject prefabButton_ = null;
		[SerializeField]
		private GameObject prefabCardPreview_ = null;
		[SerializeField]
		private GameObject prefabCard_ = null;

		[SerializeField]
		private GameObject ceilingAttention_ = null;

		[SerializeField]
		private Transform transButton_ = null;
		[SerializeField]
        private Animator animator_ = null;
		[SerializeField]
		private Image imageBanner_ = null;
		[SerializeField]
		private TextMeshProUGUI textTitle_ = null;
		[SerializeField]
		private TextMeshProUGUI textDate_ = null;
        #endregion

        #region Member
        private List<MU3Gacha> gachaes_ = null;
		private List<MU3GachaCard> gachaCards_ = null;
		private int selectedGachaIndex_ = -1;
		private Action<int, int> onClose_ = null;
		MU3UIButton buttonClose_ = null;

        #region SurveyIndecater
        private MU3UICardPreview cardPreview_ = null;
		#endregion


		#region SelectGacha
		private UI_CMN_CardData_00 selectGachaCardPreview_ = null;
		private bool isClickSelectGachaButton_ = false;
		#endregion

		private MU3UserCard selectedCard_ = null;

        private MU3Dialog dialog_ = null;
        #endregion

        // sort user's card
        private int cmpGachaCard(MU3GachaCard c0, MU3GachaCard c1)
        {
            // Cards that are both pickup and select sort first, then pickup-only, then
            // select-only, then higher rarity, then ascending sortOrder_. For example, c0 at
            // rarity 4 against c1 at rarity 2 returns 2 - 4 = -2, so c0 comes first.
            var select0 = c0.isPickup_ && c0.isSelect_;
            var select1 = c1.isPickup_ && c1.isSelect_;
            if(select0 != select1)
            {
                return select0 ? -1 : 1;
            }

            if (c0.isPickup_ != c1.isPickup_)
            {
                return c0.isPickup_ ? -1 : 1;
            }

            if(c0.isSelect_ != c1.isSelect_)
            {
                return c0.isSelect_ ? -1 : 1;
            }

            if (c0.rarity_ != c1.rarity_)
            {
                return c1.rarity_ - c0.rarity_;
            }

            return c0.sortOrder_ - c1.sortOrder_;
        }

        /// <summary>
        /// Start reads buttonClose_, so this must be called before Unity runs Start on the new
        /// object.
        /// </summary>
        public void initializePage(List<MU3Gacha> gachaes, int selected, int leftIndex, Action<int, int> onClose, bool isClickSelectGachaButton = false)
        {
            initialize(new Vector3(0, -329, 0));
			gachaes_ = gachaes;
			selectedGachaIndex_ = selected;

			isClickSelectGachaButton_ = isClickSelectGachaButton;

			// create reads isClickSelectGachaButton_ and may set selectedCard_, so it must run
			// after the flag is stored and before the close button pattern below is chosen.
			create(selectedGachaIndex_);

			// buttonClose
			Utility.disableImageComponent(transButton_);
			buttonClose_ = Utility.Instantiate<MU3UIButton>(prefabButton_, transButton_);
			var imageChanger = buttonClose_.GetComponentInChildren<MU3UIImageChanger>();

			// 初期値
			if (imageChanger != null)
            {
				// Browse mode uses pattern 6. Select mode uses 0 when create already picked a card
				// and 1 when the list is empty.
				imageChanger.patternNumber = 6;

				if(isClickSelectGachaButton_ == true)
                {
					imageChanger.patternNumber = (selectedCard_ != null) ? 0 : 1;
                }
			}

			buttonClose_.OnClick = onClickClose;

			onClose_ = onClose;

			// This hidden card view is handed to the confirm dialog; endDialog parents it back
			// here and hides it again.
			selectGachaCardPreview_ = Utility.Instantiate(prefabCard_, this.transform).GetComponent<UI_CMN_CardData_00>();
			selectGachaCardPreview_.gameObject.SetActive(false);
			
			if(isClickSelectGachaButton_ == true)
            {
				ContextBase<CommonContext>.Instance.SoundManager.play(Common.Sound.SoundManager.Project.MU3, 973, 1.0f, false, Common.Sound.Priority.SE);
			}
		}

		/// <summary>
		/// The close button stays disabled, checked once per frame, until layer 0 reaches the loop
		/// state. In select mode it stays disabled if create found no card to select.
		/// </summary>
		IEnumerator Start()
        {
			buttonClose_.Enable = false;

			while (true)
			{
				var stateInfo = animator_.GetCurrentAnimatorStateInfo(0);

				if (MU3Static.AnimID_Loop == stateInfo.shortNameHash)
				{
					break;
				}
				yield return null;
			}

			if(isClickSelectGachaButton_ == true)
            {
				buttonClose_.Enable = (selectedCard_ != null);
			}
			else
            {
				buttonClose_.Enable = true;
			}

        }

        /// <summary>
        /// Runs after wait destroys the object, so any open preview is freed along with the dialog.
        /// </summary>
        void OnDestroy()
		{
			Utility.destroyGameObject<MU3UICardPreview>(ref cardPreview_);
			Utility.unloadUnusedAssets();
		}

		#region Create
        /// <summary>
        /// False during the in and out animations, so taps and close clicks arriving then are
        /// dropped.
        /// </summary>
        protected override bool IsInteractable
		{
			get { return animator_.GetCurrentAnimatorStateInfo(0).shortNameHash == MU3Static.AnimID_Loop; }
		}

		/// <summary>
		/// Global indices start..end-1 map onto the first page's slots from slot 0. Each slot's
		/// header image changer is taken from its first child, and ownership is looked up by
		/// cardId_.
		/// </summary>
		void InitializeCardHeader(int start, int end)
		{
			var localI = 0;
			var user = MU3Context.Instance.User;

			for (var i = start; i < end; i++)
			{
				var transform = pages_[0][localI];
				var imageAttribute = transform.GetChild(0).GetComponent<MU3UIImageChanger>();

                var card = gachaCards_[i];
                var userCard = user.getCard(card.cardId_);
                var isValidUserCard = (userCard != null);

                if (imageAttribute != null)
                {
                    setupCardHeader(card, imageAttribute, isValidUserCard);
                }

				localI++;
			}
		}


		/// <summary>
		/// Pattern 0 means pickup and select, 1 pickup only, 2 select only, and -1 hides the
		/// header. In select mode the pattern is replaced by the Select or HaveCard state,
		/// depending on ownership.
		/// </summary>
		private void setupCardHeader(MU3GachaCard card, MU3UIImageChanger imageChanger, bool isValidUserCard = false)
        {
			var isNowAflame = card.isPickup_;
			var isSelectGacha = card.isSelect_;

			if (imageChanger == null)
				return;

			var attribute = imageChanger.patternNumber;

			if(isNowAflame && isSelectGacha)
            {
				attribute = 0;
            }
            else if(isNowAflame)
            {
				attribute = 1;
            }
			else if(isSelectGacha)
            {
				attribute = 2;
            }
            else
			{
				attribute = -1;
			}

			if(isClickSelectGachaButton_ == true)
            {
				var select = (isValidUserCard == false ? (int)MU3UIImageChanger.GachaCardHeaderState.Select : (int)MU3UIImageChanger.GachaCardHeaderState.HaveCard);
				attribute = select;
            }

			bool dispHeader = true;

            if (attribute == -1)
            {
				dispHeader = false;
            }

			imageChanger.gameObject.SetActive(dispHeader);
			imageChanger.patternNumber = attribute;
		}

		/// <summary>
		/// In select mode, each loop step moves a card to sibling index 0, so the cards end up in
		/// reverse order before the slot's other children and are drawn beneath them. Their print
		/// and new-icon covers are also cleared.
		/// </summary>
		protected override void onCreate(int start, int end)
		{
			base.onCreate(start, end);
			InitializeCardHeader(start, end);

			if(isClickSelectGachaButton_ == false)
            {
				return;
            }

			var localLength = end - start;
			for (int i = 0; i < localLength; i++)
            {
				var card = pages_[0].UiCards[i];
				card.gameObject.transform.SetSiblingIndex(0);
				card.setNoPrintCover(false);
				card.setPrintableCover(false);
                card.setEnableNewIcon(false);
			}
		}

		/// <summary>
		/// カードデータと等価な userCard を 所持リストから探し出す
		/// </summary>
		/// <returns>同じカードデータの userCard</returns>
		private MU3UserCard FindSameIDUserCard(CardData cardData)
        {
			// Matching uses reference identity of CardData, so a card is found only when the user
			// card holds the same instance the data manager returned. Returns null when none
			// match.
			var cards = MU3Context.Instance.User.Cards;
			MU3UserCard ret = null;

			foreach(var card in cards)
            {
				if (ReferenceEquals(card.CardData, cardData))
				{
					ret = card;
					break;
				}
            }

			return ret;
        }

		/// <summary>
		/// A card the user does not own gets a fresh MU3UserCard built from its ID, so every
		/// select-mode entry has a non-null card_.
		/// </summary>
		private MU3UserCard FillUserCard(CardData cardData)
        {
			var find = FindSameIDUserCard(cardData);

			if (find == null)
			{
				find = new MU3UserCard(cardData.GetID());
			}
	
			return find;
        }

		/// <summary>
		/// Returns without building anything when selected is past the end of the list, including
		/// when the list is empty.
		/// </summary>
		private void create(int selected)
		{
			if (this.gachaes_.Count <= selected)
				return;

			var dataManager = ContextBase<CommonContext>.Instance.MU3DataManager;

			var gacha = this.gachaes_[selected];
			// The sort is in place, so the caller's gacha.Cards list is reordered too.
			gacha.Cards.Sort(cmpGachaCard);

			// Select mode works on a new list holding only isSelect_ cards. Browse mode uses
			// gacha.Cards itself.
			gachaCards_ = (isClickSelectGachaButton_ == true) ? gacha.Cards.Where(x => { return x.isSelect_ == true; }).ToList() : gacha.Cards;
			var count = gachaCards_.Count;

			// The array is sized for every card, but cards with no data are skipped and g counts
			// only the filled slots. For example, 10 cards with 2 missing give g = 8, and only the
			// first 8 entries reach initializePage.
			var entries = new MU3UICardList.Entry[count];
			var g = 0;
			for (var i = 0; i < count; ++i)
			{
				var card = gachaCards_[i];
				var cardData = dataManager.getCard(card.cardId_);
				if (cardData == null)
					continue;

				if (isClickSelectGachaButton_ == true)
				{
					entries[g] = new MU3UICardList.Entry(FillUserCard(cardData), cardData);
				}
                else
                {
					// Browse entries carry only the card data; card_ is left unset.
					entries[g].cardData_ = cardData;
				}	
				g++;
			}

			initializePage(g, entries, onClickCard, null, onHoldClickCard);

			imageBanner_.sprite = MU3ResourceManager.loadGachaBannerImage(gacha.ID, MU3ResourceManager.UIResourceSize.S);
			imageBanner_.color = Color.white;

			textTitle_.text = Utility.removeEscapedLineFeed(ContextBase<CommonContext>.Instance.StringBuilder, gacha.Name);
			// End dates at or past GachaMaxDate count as open-ended and show the fixed string
			// instead. "HH" is the 24-hour clock.
			textDate_.text = (gacha.EndDate < MU3Static.GachaMaxDate) ? gacha.EndDate.ToString(MU3Static.GachaDateFormatString) : MU3Static.GachaDateInvalidString;

			// 天井関連
			if(ceilingAttention_ != null)
            {
				// The ceiling notice is shown only for gachas whose IsCeiling is set.
				ceilingAttention_.SetActive(gacha.IsCeiling);
            }

			// フッターカード切替
			if(isClickSelectGachaButton_ == true)
            {
				// Every filled select-mode entry has a card_, so with g > 0 First returns
				// entries[0]. That card becomes the initial selection without a sound.
				if (g <= 0)
					return;

				// 使えるなら表示
				var entry = entries.First(x => { return x.card_ != null; });

				if (entry.card_ != null)
                {
					UpdateSelectCard(entry.card_, false);
				}
			}

		}

		/// <summary>
		/// 通常時のカードタップ
		/// </summary>
		private void onClickCard(MU3UICard.CardData cardData)
		{
			// ロールカードタップ時の挙動
			if (IsInteractable == false)
				return;

			// A tap is ignored while a preview or the confirm dialog is open. In select mode it
			// selects the card; otherwise it opens the full preview.
			if (null != cardPreview_)
				return;

			if (null != dialog_)
				return;

			if (isClickSelectGachaButton_ == true)
			{
				UpdateSelectCard(cardData.userCard_);
            }
            else
            {
				CreateCardPreview(cardData);
            }
		}

		/// <summary>
		/// The preview opens on the Dialog canvas. onFinishCardPreview clears cardPreview_ when it
		/// closes, which lets taps through again.
		/// </summary>
		private void CreateCardPreview(MU3UICard.CardData cardData)
        {
			var dataManager = ContextBase<CommonContext>.Instance.MU3DataManager;

			var data = dataManager.getCard(cardData.cardId_);

			if (data == null)
				return;

			var canvas = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Dialog);
			cardPreview_ = Utility.Instantiate<MU3UICardPreview>(prefabCardPreview_, canvas.transform);

			cardPreview_.initialize(data, CommonStatic.CardPreviewMode.Gacha, false, false, onFinishCardPreview);
		}

        /// <summary>
        /// ロングクリック時
        /// </summary>
        /// <param name="cardData"></param>
        private void onHoldClickCard(MU3UICard.CardData cardData)
        {
			// ガチャ選択時以外は 無効
			if (isClickSelectGachaButton_ == false)
				return;

			// Because a tap selects in this mode, a long press is the way to open the full preview
			// here.
			CreateCardPreview(cardData);
        }

		/// <summary>
		/// Reads selectedCard_ without a null check; onClickClose only gets here once a card is
		/// selected.
		/// </summary>
		private void CreateSelectGachaCardPreview()
        {
			var userData = new UI_CMN_CardData_00.CardData();
			userData.data_ = selectedCard_.CardData;
			userData.charaData_ = selectedCard_.CharaData;
			userData.holo_ = false;
			userData.rarity_ = selectedCard_.Rarity;
			userData.attribute_ = selectedCard_.Attribute;
			userData.ownCount_ = selectedCard_.LocalOwnCount;
			userData.awaken_ = (UI_CMN_CardData_00.Awaken)selectedCard_.AwakeNo;
			userData.locationTest_ = false;

			selectGachaCardPreview_.set(userData);
			selectGachaCardPreview_.CardMask = true;

			selectGachaCardPreview_.gameObject.SetActive(true);

			Utility.unloadUnusedAssets();
		}

		private void CreateSelectGachaCardPreviewDialog()
        {
			var context = MU3Context.Instance;
			// The list is disabled while the dialog is open; onClickConfirmDialog re-enables it.
			Enable = false;

			dialog_ = context.createDialog(CommonStatic.CanvasLayer.Dialog);
			dialog_.initializeCard(
					0,
					selectGachaCardPreview_.gameObject,
					onClickConfirmDialog,
					0f,
					3,
					true
					);

			// The dialog is parented under this object, and the card view is filled only after the
			// dialog has taken it.
			dialog_.gameObject.transform.SetParent(this.transform);
			CreateSelectGachaCardPreview();
		}

        private void onClickConfirmDialog(MU3Dialog dialog, int selected)
        {
			endDialog();
			Enable = true;

			// Index 0 confirms: it reports the card data ID and the user card ID, then runs the
			// same exit as browse-mode close. Any other index only closes the dialog. If onClose_
			// is null, the dialog stays open.
			switch (selected)
            {
				case 0:
					if(null != onClose_)
                    {
						onClose_(selectedCard_.CardData.GetID(), selectedCard_.ID);

						buttonClose_.Enable = false;
						animator_.SetTrigger(CommonStatic.AnimID_Out);
						StartCoroutine(wait());
					}
					break;
				case 1:
                default:
					break;
            }
        }

		/// <summary>
		/// Setting dialog_ and cardPreview_ back to null is what lets onClickCard accept taps
		/// again.
		/// </summary>
		private void endDialog()
        {
			selectGachaCardPreview_.transform.SetParent(this.transform, false);
			selectGachaCardPreview_.gameObject.SetActive(false);

			if (null != dialog_)
            {
				dialog_.end(true);
				dialog_ = null;
            }

			if (null != cardPreview_)
            {
				cardPreview_.end(true);
				cardPreview_ = null;
            }
		}

		private void UpdateSelectCard(MU3UserCard userCard, bool playSE = true)
        {
			// First throws if userCard is not in cards_. Callers pass a card_ taken from these
			// entries.
			var entry = cards_.First(x => { return (x.card_ == userCard); });
			selectedCard_ = entry.card_;

			// 選択表示
			for(var i = 0; i < cards_.Length; i++)
            {
				// Exactly one entry is marked selected; every other entry is cleared.
				cards_[i].card_.Selected = (selectedCard_ == cards_[i].card_);
            }
			select();
			if(playSE == true)
            {
				ContextBase<CommonContext>.Instance.SoundManager.play(Common.Sound.SoundManager.Project.MU3, 73, 1.0f, false, Common.Sound.Priority.SE);
			}
		}

		private void onFinishCardPreview()
		{
			cardPreview_ = null;
		}

		private void onClickClose(MU3UIButton button)
		{
			if (IsInteractable == false)
				return;

            if (isClickSelectGachaButton_ == true)
            {
				if (selectedCard_ == null)
				{
					return;
				}

				CreateSelectGachaCardPreviewDialog();
			}
			else
            {
				button.Enable = false;
				animator_.SetTrigger(CommonStatic.AnimID_Out);
				StartCoroutine(wait());
			}	
        }

		/// <summary>
		/// Polls once per frame until the out state has reached normalizedTime 1, then destroys the
		/// object.
		/// </summary>
		private IEnumerator wait()
		{
			while (true)
			{
				yield return 0;
				var state = animator_.GetCurrentAnimatorStateInfo(0);
				if (state.shortNameHash == CommonStatic.AnimID_Out && 1.0f <= state.normalizedTime)
					break;
			}
			GameObject.Destroy(this.gameObject);
		}
		#endregion
	}
}
