/*
 * Shows a paged grid of cards using two page objects: pages_[0] is the visible page and pages_[1]
 * is a spare. Call initialize once to create the arrow buttons, the page index and the slide
 * curves and to hook up swipes. initializePage then takes the entries and callbacks, counts pages
 * and builds page 0. Arrow clicks and horizontal swipes call createPage, which fills the spare
 * with the requested slice, swaps the two pages and slides them with a coroutine that re-enables
 * input at the end. Subclasses can block navigation through IsInteractable and react to each built
 * slice through onCreate.
 */
using UnityEngine;
using UnityEngine.UI;
using CardMaker.MU3.DataStudio;
using CardMaker.Common;
using Sound = CardMaker.Common.Sound;

namespace CardMaker.MU3 {
	public class MU3UICardList : MonoBehaviour {
		/// <summary>
		/// Because Entry is a struct, MU3UICardListPage.createPage writes the lazily loaded sprite_
		/// into the array element itself. The array is the one held in cards_, so a revisited page
		/// reuses the sprite.
		/// </summary>
		public struct Entry {
			public MU3UserCard			card_;
			public CardData				cardData_;
			public Sprite				sprite_;

			public Entry(MU3UserCard card, CardData cardData)
			{
				card_		= card;
				cardData_	= cardData;
				sprite_		= null;
			}
		}

		public readonly static Vector3	CardList_Position_Center	= new Vector3(0f, 0f, 0f);
		/// <summary>
		/// Left and Right sit one page width (1020) from center, and slides move the pages between
		/// these points.
		/// </summary>
		public readonly static Vector3	CardList_Position_Left		= new Vector3(-1020f, 0f, 0f);
		public readonly static Vector3	CardList_Position_Right		= new Vector3(1020f, 0f, 0f);

		public const float				TransitionTime				= 0.2f;
		
		[SerializeField]
		protected GameObject			prefabArrow_ = null;
		[SerializeField]
		protected GameObject			prefabPageIndex_ = null;
		
		[SerializeField]
		protected Transform				transArrowLeft_ = null;
		[SerializeField]
		protected Transform				transArrowRight_ = null;
		[SerializeField]
		protected Transform				transPageBase_ = null;
		
		/// <summary>
		/// pages_[0] is always the front page; createPage swaps it with pages_[1] on each change.
		/// </summary>
		[SerializeField]
		protected MU3UICardListPage[]	pages_ = new MU3UICardListPage[]{ null, null };
		[SerializeField]
		protected Swipe					swipe_ = null;
		
		/// <summary>
		/// This stays -1 until initializePage sets it to 0.
		/// </summary>
		protected int					currentPage_ = -1;
		protected MU3UIPageIndex		pageIndex_ = null;

		protected AnimationCurve		animCurveToLeft_ = null;
		protected AnimationCurve		animCurveToRight_ = null;

		protected Button				buttonArrowLeft_ = null;
		protected Button				buttonArrowRight_ = null;

		protected System.Action<MU3UICard.CardData>
			onClick_ = null,
			onDoubleClick_ = null,
			onHold_ = null;

		protected int		size_ = 0;
		protected Entry[]	cards_ = null;

		/// <summary>
		/// An arrow becomes interactable only if its animator State is 1 (set by setPageArrow when
		/// a neighbour page exists) and value is true. Only the front page is toggled.
		/// </summary>
		public bool Enable
		{
			set 
			{
				buttonArrowLeft_.interactable	= (buttonArrowLeft_.GetComponent<Animator>().GetInteger(MU3Static.AnimID_State) == 1) && value;
				buttonArrowRight_.interactable	= (buttonArrowRight_.GetComponent<Animator>().GetInteger(MU3Static.AnimID_State) == 1) && value;
				swipe_.enabled					= value;
				pages_[0].Enable				= value;
			}
		}

		public int Capacity { get { return pages_[0].Capacity; } }

		public void initialize(Vector3 pagePosition)
		{
			Utility.disableImageComponent (transArrowLeft_);
			Utility.disableImageComponent (transArrowRight_);
			pageIndex_			= Utility.Instantiate (prefabPageIndex_, transPageBase_).GetComponent<MU3UIPageIndex>();
			pageIndex_.transform.localPosition = pagePosition;
			// Each curve eases x from 0 to ±1020 over TransitionTime. The outgoing page follows
			// the curve, and the incoming page trails it by one page width.
			animCurveToRight_	= AnimationCurve.EaseInOut (0, CardList_Position_Center.x, TransitionTime, CardList_Position_Right.x);
			animCurveToLeft_	= AnimationCurve.EaseInOut (0, CardList_Position_Center.x, TransitionTime, CardList_Position_Left.x);
			buttonArrowLeft_	= Utility.Instantiate (prefabArrow_, transArrowLeft_).GetComponent<Button> ();
			// The left arrow is the same prefab rotated 180° about z.
			buttonArrowLeft_.transform.localRotation = Quaternion.Euler (0f, 0f, 180f);
			buttonArrowRight_	= Utility.Instantiate (prefabArrow_, transArrowRight_).GetComponent<Button> ();

			buttonArrowLeft_.interactable	= false;
			buttonArrowRight_.interactable	= false;
			buttonArrowLeft_.onClick.AddListener (onClickLeftArrow);
			buttonArrowRight_.onClick.AddListener (onClickRightArrow);
			swipe_.onAction_ = onSwipe;
		}

		public void initializePage(int size, Entry[] cards, System.Action<MU3UICard.CardData> onClick, System.Action<MU3UICard.CardData> onDoubleClick, System.Action<MU3UICard.CardData> onHold)
		{
			size_			= size;
			cards_			= cards;
			onClick_		= onClick;
			onDoubleClick_	= onDoubleClick;
			onHold_			= onHold;

			int capacity = Capacity;
			// The page count is rounded up. For example, size 25 with capacity 12 gives 2 with a
			// remainder of 1, so 3 pages; size 24 gives 2 pages; size 0 gives 0 pages.
			int page = size / capacity;
			int mod = size - (page * capacity);
			if (0 < mod) {
				// ページ数に端数が出ればページ数を1つ増やす。
				++page;
			}

			pageIndex_.initialize (0, page);
			currentPage_ = 0;

			int start = (currentPage_ * capacity);
			// Non-final pages get a full capacity, and the last page ends at size. With 3 pages
			// and size 25, page 2 spans entries 24 to 25.
			int end = (currentPage_ < (pageIndex_.Total - 1)) ? start + capacity : size;
			// Every entry in [0, size) that has a card is deselected; entries with a null card_
			// are skipped.
			for (int i = 0; i < size; ++i) {
				if (cards[i].card_ != null) {
					cards[i].card_.Selected = false;
				}
			}

			pages_[0].transform.SetParent (transPageBase_);
			pages_[1].transform.SetParent (transPageBase_);
			pages_[0].createPage (start, end, cards, onClick, onDoubleClick, onHold);
			pages_[0].transform.localPosition = CardList_Position_Center;
			// The spare page is cleared and hidden until the next page change fills it.
			pages_[1].clear();                                   
			pages_[1].gameObject.SetActive (false);
			pageIndex_.Page = currentPage_;
			setPageArrow ();
			onCreate (start, end);
		}

		public void select()
		{
			pages_[0].select ();
		}

		protected virtual bool IsInteractable { get { return true; } }
		/// <summary>
		/// Called with the slice that was just built, after initializePage and after each page
		/// change.
		/// </summary>
		protected virtual void onCreate(int start, int end) { }

		private void createPage(int page)
		{
			// The request is clamped to the valid range. For example, with 3 pages a request for 5
			// becomes 2. A request equal to the current page returns without rebuilding.
			page = Mathf.Clamp (page, 0, (pageIndex_.Total - 1));
			if (page == currentPage_) {
				// 変わらない。
				return;
			}

			int capacity	= Capacity;
			int prev		= currentPage_;
			currentPage_	= page;
			int start		= currentPage_ * capacity;
			int end			= (currentPage_ < (pageIndex_.Total - 1)) ? start + capacity : size_;

			// After the swap, the previously visible page becomes pages_[1] and slides out, while
			// the former spare is rebuilt as the new front page.
			Utility.swap<MU3UICardListPage> (ref pages_[0], ref pages_[1]);
			pages_[0].createPage(start, end, cards_, onClick_, onDoubleClick_, onHold_);
			pages_[0].gameObject.SetActive (true);
			pages_[0].select ();
			// Both pages stay disabled during the slide. The coroutine later re-enables only
			// pages_[0] through the Enable setter.
			pages_[0].Enable = false;
			pages_[1].Enable = false;
			// This stops any slide still running, so only one coroutine moves the pages.
			StopAllCoroutines ();
			if (prev < currentPage_) {
				// 右移動
				StartCoroutine(toRightPage ());
			}
			else if (currentPage_ < prev) {
				// 左移動
				StartCoroutine (toLeftPage ());
			}
			else {
				// ページ同じ。
				setPageArrow ();
				pages_[0].transform.localPosition = CardList_Position_Center;
				pages_[0].Enable = true;
				pages_[1].gameObject.SetActive (false);
				pageIndex_.Page = currentPage_;
			}

			onCreate (start, end);
		}

		/// <summary>
		/// The left arrow is active unless on the first page or there is only one page. The right
		/// arrow is active unless on the last page. The In trigger fires only when both are active;
		/// for example, page 1 of 3 fires it, while page 0 only sets the right arrow's State to 1.
		/// </summary>
		private void setPageArrow()
		{
			Animator animArrowLeft	= buttonArrowLeft_.GetComponent<Animator>();
			Animator animArrowRight	= buttonArrowRight_.GetComponent<Animator>();
			if (currentPage_ <= 0 || pageIndex_.Total <= 1) {
				animArrowLeft.SetInteger (MU3Static.AnimID_State, 0);
				buttonArrowLeft_.interactable = false;
			}
			else {
				animArrowLeft.SetInteger (MU3Static.AnimID_State, 1);
				buttonArrowLeft_.interactable = true;
			}
			int last = pageIndex_.Total - 1 ;
			if (last <= currentPage_ || pageIndex_.Total <= 1) {
				animArrowRight.SetInteger (MU3Static.AnimID_State, 0);
				buttonArrowRight_.interactable = false;
			}
			else {
				animArrowRight.SetInteger (MU3Static.AnimID_State, 1);
				buttonArrowRight_.interactable = true;
			}
			if (buttonArrowLeft_.interactable && buttonArrowRight_.interactable) {
				animArrowLeft.SetTrigger (MU3Static.AnimID_In);
				animArrowRight.SetTrigger (MU3Static.AnimID_In);
			}
		}

		/// <summary>
		/// The new page starts at +1020 and the old page at center. Each frame the old page's x
		/// follows animCurveToLeft_ from 0 to -1020, and the new page stays at that x plus 1020, so
		/// it arrives at 0. time can overshoot TransitionTime, so the final positions are set
		/// exactly after the loop.
		/// </summary>
		private System.Collections.IEnumerator toRightPage()
		{
			buttonArrowLeft_.interactable	= false;
			buttonArrowRight_.interactable	= false;

			Vector3 posNext		= CardList_Position_Right;
			Vector3 posPrev		= CardList_Position_Center;
			pages_ [0].transform.localPosition	= posNext;
			pages_ [1].transform.localPosition	= posPrev;

			float time = 0.0f;
			while (time < TransitionTime) {
				time += Time.deltaTime;
				posPrev.x			= animCurveToLeft_.Evaluate (time);
				posNext.x			= posPrev.x + CardList_Position_Right.x;
				pages_[0].transform.localPosition	= posNext;
				pages_[1].transform.localPosition	= posPrev;
				yield return null;
			}
			
			pages_[0].transform.localPosition = CardList_Position_Center;
			pages_[1].transform.localPosition = CardList_Position_Left;
			
			setPageArrow ();
			// This re-enables the swipe and the front page's cards, and the arrows where their
			// animator State is 1.
			Enable								= true;
			pages_[1].gameObject.SetActive (false);
			pageIndex_.Page						= currentPage_;
		}

		/// <summary>
		/// This mirrors toRightPage: the new page enters from -1020 while the old page eases toward
		/// +1020.
		/// </summary>
		private System.Collections.IEnumerator toLeftPage()
		{
			buttonArrowLeft_.interactable	= false;
			buttonArrowRight_.interactable	= false;
			
			Vector3 posNext	= CardList_Position_Left;
			Vector3 posPrev	= CardList_Position_Center;
			pages_[0].transform.localPosition	= posNext;
			pages_[1].transform.localPosition	= posPrev;

			float time = 0.0f;
			while (time < TransitionTime) {
				time += Time.deltaTime;
				posPrev.x			= animCurveToRight_.Evaluate(time);
				posNext.x			= posPrev.x + CardList_Position_Left.x;
				pages_ [0].transform.localPosition = posNext;
				pages_ [1].transform.localPosition = posPrev;
				yield return null;
			}

			pages_[0].transform.localPosition	= CardList_Position_Center;
			pages_[1].transform.localPosition	= CardList_Position_Right;
			setPageArrow ();
			Enable								= true;
			pages_[1].gameObject.SetActive (false);
			pageIndex_.Page						= currentPage_;
		}

		private void onClickLeftArrow()
		{
			// The button's interactable flag is false during slides and on the first page, so the
			// click is ignored in those cases.
			if(!IsInteractable || !buttonArrowLeft_.interactable) return;

			CommonContext.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 49);
			createPage(currentPage_ - 1);
		}

		private void onClickRightArrow()
		{
			if(!IsInteractable || !buttonArrowRight_.interactable) return;

			CommonContext.Instance.SoundManager.play(Sound.SoundManager.Project.MU3, 49);
			createPage (currentPage_ + 1);
		}

		private void onSwipe(Swipe.Axis axis, float distance)
		{
			if(!IsInteractable) return;

			if (axis != Swipe.Axis.Horizontal) return;
			// A positive horizontal distance goes to the previous page and a negative one to the
			// next page. A distance of exactly 0 takes the next-page branch, and vertical swipes
			// are ignored.
			if (0f < distance) {
				if (buttonArrowLeft_.interactable) {
					onClickLeftArrow();
				}					
			}
			else if (buttonArrowRight_.interactable) {
				onClickRightArrow();
			}
		}
	}
}
