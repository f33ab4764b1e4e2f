/*
 * Displays one card tile from a CardData: its sprite, printable count or unprintable cover, expiry
 * or print deadline, an awakening badge, a new icon and a selection frame. set fills all of these
 * from the user card and hides the per-user parts when there is none. Awake wires the button
 * events from MU3UICardButton, and each event passes the stored CardData to the delegate given
 * through setDelegates; clear and clearDelegates drop those delegates.
 */
using System;

using UnityEngine;
using UnityEngine.UI;
using CardMaker.Common;

namespace CardMaker.MU3 {
	public class MU3UICard : MonoBehaviour {
		/// <summary>
		/// Card ID paired with the user's card, which may be null; set shows fewer parts when it
		/// is.
		/// </summary>
		public struct CardData {
			public int 				cardId_;
			public MU3UserCard		userCard_;

			public CardData(int cardId, MU3UserCard userCard) {
				this.cardId_	= cardId;
				this.userCard_	= userCard;
			}
		}

		[SerializeField] private GameObject			prefabNewIcon_				= null;
		[SerializeField] private Image				image_						= null;
		[SerializeField] private MU3UICardButton	button_						= null;
		[SerializeField] private GameObject			printable_					= null;
		[SerializeField] private GameObject			unprintableCover_			= null;
		[SerializeField] private MU3UICounter		numberPrintable_			= null;
		[SerializeField] private GameObject			printableExpired_			= null;
		[SerializeField] private MU3Text			printDeadline_				= null;
		[SerializeField] private Animator			animSelectedFrame_			= null;
		[SerializeField] private MU3UIImageChanger	imageAwake_					= null;
		[SerializeField] private Transform			transNewIcon_				= null;

		private CardData			cardData_;
		private System.Action<CardData> onClick_		= null;
		private System.Action<CardData> onDoubleClick_	= null;
		private System.Action<CardData> onHold_			= null;

		public bool Enable {
			get
			{
				return button_.interactable;
			}
			set
			{
				button_.interactable = value;
			}
		}
		/// <summary>
		/// Scales only the first child, so the root transform keeps its scale; with no children
		/// nothing changes.
		/// </summary>
		public Vector3 Scale {
			set
			{
				if(0 < transform.childCount) {
					transform.GetChild(0).transform.localScale = value;
				}
			}
		}

		/// <summary>
		/// Click and double-click delegates are cleared here, so callers register them again with
		/// setDelegates after set; onHold_ keeps its value.
		/// </summary>
		public void set( CardData cardData, Sprite sprite, bool forceIsNew = false, bool forceIsNewValue = false)
		{
			cardData_	= cardData;

			onClick_		= null;
			onDoubleClick_	= null;

			image_.sprite	= (Sprite)null;
			if(null == cardData.userCard_) {
				printable_.SetActive(false);
				unprintableCover_.SetActive(false);
				printableExpired_.SetActive(false);
				printDeadline_.transform.parent.gameObject.SetActive(false);
				this.setEnableNewIcon(false);

				if(null == sprite) {
					image_.enabled = false;
				}
				else {
					image_.enabled = true;
					image_.sprite = sprite;
				}
				imageAwake_.gameObject.SetActive(false);
			}
			else {
				// Without a sprite, the printable and expiry parts are left as they were.
				if(null == sprite) {
					image_.enabled = false;
				}
				else {
					image_.enabled = true;
					image_.sprite = sprite;

					// setExpired reads cardData_, which must already hold the new data assigned
					// above.
					setExpired();
					if(cardData.userCard_.IsExpired) {
						printable_.SetActive(false);
						unprintableCover_.SetActive(false);
					}
					else {
						int printable = cardData.userCard_.LocalPrintableCount;
						// Zero or fewer printable copies show the unprintable cover; a positive
						// count shows the counter instead.
						if(printable <= 0) {
							printable_.SetActive(false);
							unprintableCover_.SetActive(true);
						}
						else {
							printable_.SetActive(true);
							unprintableCover_.SetActive(false);

							numberPrintable_.CounterAsInt = printable;
						}
					}
				}
				// IsChoKaika is tested first, so pattern 2 wins when both flags are set.
				if(cardData.userCard_.IsChoKaika) {
					imageAwake_.gameObject.SetActive(true);
					imageAwake_.patternNumber = 2;
				}
				else if(cardData.userCard_.IsKaika) {
					imageAwake_.gameObject.SetActive(true);
					imageAwake_.patternNumber = 1;
				}
				else {
					imageAwake_.gameObject.SetActive(false);
				}
				// forceIsNew lets the caller override IsNew with forceIsNewValue.
				bool isNew = forceIsNew ? forceIsNewValue : cardData.userCard_.IsNew;
				this.setNewIcon(isNew);
			}
			// Refreshes the selection frame for the new data, which also plays the out trigger
			// when there is no user card.
			this.select();
		}

		public void setNoPrintCover(bool isSet) {
			unprintableCover_.SetActive(isSet);
		}

		public void setPrintableCover(bool isSet) {
			printable_.SetActive(isSet);
		}

		public void setEnableNewIcon(bool enable) {
			transNewIcon_.gameObject.SetActive(enable);
		}

		/// <summary>
		/// Needs a non-null user card in cardData_. An expired card hides the deadline; otherwise
		/// the deadline shows only when DisplayPrintDeadline is set.
		/// </summary>
		public void setExpired() {
			if(cardData_.userCard_.IsExpired) {
				printableExpired_.SetActive(true);
				printDeadline_.transform.parent.gameObject.SetActive(false);
			}
			else if(cardData_.userCard_.DisplayPrintDeadline) {
				printableExpired_.SetActive(false);
				printDeadline_.transform.parent.gameObject.SetActive(true);
				printDeadline_.text = cardData_.userCard_.PrintDeadline.ToString("yyyy年MM月dd日");
			}
			else {
				printableExpired_.SetActive(false);
				printDeadline_.transform.parent.gameObject.SetActive(false);
			}
		}

		public void setDelegates(System.Action<CardData> onClick, System.Action<CardData> onDoubleClick, System.Action<CardData> onHold) {
			onClick_			= onClick;
			onDoubleClick_		= onDoubleClick;
			onHold_ = onHold;
		}

		/// <summary>
		/// Keeps cardId_ and re-enables the button so the tile can be reused.
		/// </summary>
		public void clear() {
			cardData_.userCard_	= null;
			image_.sprite		= null;
			this.clearDelegates();
			this.Enable = true;
		}

		public void clearDelegates() {
			onClick_			= null;
			onDoubleClick_		= null;
			onHold_				= null;
		}

		public int CardID {
			get {
				return cardData_.cardId_;
			}
		}
		public MU3UserCard UserCard {
			get {
				return cardData_.userCard_;
			}
		}

		public void select() {
			// Triggers are set only once the Animator is initialized, and the opposite trigger is
			// reset so a pending one cannot undo this state.
			if(animSelectedFrame_.isInitialized) {
				if(cardData_.userCard_ != null && cardData_.userCard_.Selected) {
					animSelectedFrame_.ResetTrigger(MU3Static.AnimID_Out);
					animSelectedFrame_.SetTrigger(MU3Static.AnimID_In);
				}
				else {
					animSelectedFrame_.ResetTrigger(MU3Static.AnimID_In);
					animSelectedFrame_.SetTrigger(MU3Static.AnimID_Out);
				}
			}
		}

		void Awake() {
			// Listeners are added once here, so later delegate changes only swap the stored
			// actions.
			button_.onClick.AddListener(onClick);
			button_.onDoubleClick.AddListener(onDoubleClick);
			button_.onHold.AddListener(onHold);
			Utility.disableImageComponent(transNewIcon_);
		}

		private void onClick() {
			if(onClick_ != null) {
				onClick_(cardData_);
			}
		}

		private void onDoubleClick() {
			if(onDoubleClick_ != null) {
				onDoubleClick_(cardData_);
			}
		}
		
		private void onHold() {
			if(onHold_ != null) {
				onHold_(cardData_);
			}
		}

		private void setNewIcon(bool value)
		{
			this.setEnableNewIcon(value);
			// The icon prefab is instantiated only the first time the icon is shown and is reused
			// after that.
			if(transNewIcon_.childCount <= 0 && value)
			{
				Utility.Instantiate(prefabNewIcon_, transNewIcon_, null);
			}
		}
	}
}
