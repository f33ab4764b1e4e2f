/*
 * Fills a fixed set of slot transforms with card widgets. Awake turns off each slot's image and
 * allocates one widget reference per slot. createPage fills slots from entries[start, end),
 * creating widgets and loading sprites only on first use, then clears and hides the slots left
 * over. Enable, select and clear apply only to widgets that have been created.
 */
using UnityEngine;
using CardMaker.Common;

namespace CardMaker.MU3
{
	public class MU3UICardListPage : MonoBehaviour {
		[SerializeField]
		private GameObject		prefabListCard_ = null;
		[SerializeField]
		private Transform[]		transCards_ = null;

		private MU3UICard[]		uiCards_ = null;

		public Transform this[int index] { get { return transCards_[index]; } }
		public MU3UICard[] UiCards { get{ return uiCards_; } }
		public int Capacity { get { return transCards_.Length; } }

		public bool Enable
		{
			set
			{
				for (int i = 0; i < uiCards_.Length; ++i) {
					if (null != uiCards_[i]) {
						uiCards_[i].Enable = value;
					}
				}
			}
		}

		public void createPage(int start, int end, MU3UICardList.Entry[] entries, System.Action<MU3UICard.CardData> onClick, System.Action<MU3UICard.CardData> onDoubleClick, System.Action<MU3UICard.CardData> onHold)
		{
			int j = 0;
			// j is the slot index, so end - start must not exceed Capacity. For example, start 12
			// and end 20 on a 12-slot page fill slots 0 to 7, and the next loop hides slots 8 to
			// 11.
			for (int i = start; i < end; ++i, ++j) {
				if (null == uiCards_[j]) {
					uiCards_[j] = Utility.Instantiate (prefabListCard_, transCards_[j]).GetComponent<MU3UICard>();
				}
				transCards_[j].gameObject.SetActive(true);
				// The small (S) image is loaded only once per entry and stored back into the
				// shared entries array.
				if(null == entries[i].sprite_) {
					entries[i].sprite_ = MU3ResourceManager.loadCharaCardImage (entries[i].cardData_.GetID(), DB.UiResourceKindID.Card, MU3ResourceManager.UIResourceSize.S);
				}
				uiCards_[j].set (new MU3UICard.CardData (entries[i].cardData_.GetID(), entries[i].card_), entries[i].sprite_, false, false);
				uiCards_[j].setDelegates (onClick, onDoubleClick, onHold);
				uiCards_[j].Enable = true;
			}
			
			for (; j < transCards_.Length; ++j) {
				if (null != uiCards_[j]) {
					uiCards_[j].clear ();
				}
				transCards_[j].gameObject.SetActive (false);
			}
		}

		public void select()
		{
			for (int i = 0; i < uiCards_.Length; ++i) {
				if (null != uiCards_[i]) {
					uiCards_[i].select ();
				}
			}
		}

		public void clear()
		{
			for (int i = 0; i < uiCards_.Length; ++i) {
				if (null == uiCards_[i]) {
					continue;
				}
				uiCards_[i].clear ();
			}
		}

		void Awake()
		{
			for (int i = 0; i < transCards_.Length; ++i) {
				Utility.disableImageComponent (transCards_[i]);
			}
			// Entries stay null until createPage first uses their slot.
			uiCards_ = new MU3UICard[transCards_.Length];
		}
	}
}
