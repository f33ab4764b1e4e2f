/*
 * Runs the top menu's print and gacha entrance. Start builds the buttons, records in flags_
 * whether printing and gacha are available, and filters and sorts the gachas shown on the paged
 * banners. Only after that does it create mode_, so initialize and Update need Start to have run.
 * Init_Init starts the In animations, and Init_Proc moves to Proc once the print animator loops. A
 * print click passes through queue and credit dialogs; a confirmed print or a gacha click is
 * reported through onEnd_, while Enable(false) and end close any open dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Text;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
	public class MU3_Topmenu_Top : MonoBehaviour
	{
		[SerializeField]
		private GameObject prefabButtonPrint_ = null;
		[SerializeField]
		private GameObject prefabButtonArrow_ = null;
		[SerializeField]
		private Transform transButtonPrint_ = null;
		[SerializeField]
		private Transform transButtonGacha_ = null;
		[SerializeField]
		private Transform transArrowLeft_ = null;
		[SerializeField]
		private Transform transArrowRight_ = null;
		[SerializeField]
		private Animator animatorPrint_ = null;
		[SerializeField]
		private Animator animatorGatcha_ = null;
		[SerializeField]
		private Banner[] banners_ = null;
		[SerializeField]
		private GameObject freeGachaPop_ = null;
		[SerializeField]
		private MU3UIPageIndex2 pageIndex_ = null;
		[SerializeField]
		private GameObject emptyGachaWarning_ = null;

		/// <summary>
		/// Receives PrintCard after OK in the confirm dialog, or ToGatcha on a gacha click made
		/// while no dialog is open; with no handler set, both clicks do nothing.
		/// </summary>
		public Action<Result> onEnd_ = null;

		private Mode<MU3_Topmenu_Top, State> mode_;
		private BitVector32 flags_ = new BitVector32();
		private MU3UIButton buttonPrint_ = null;
		private MU3UIButton buttonGatcha_ = null;
		private Button buttonLeft_ = null;
		private Button buttonRight_ = null;
		private MU3Dialog dialog_ = null;
		private List<MU3Gacha> gachaList_ = null;

		/// <summary>
		/// Bit masks into flags_: Enable reads them to decide which buttons it may turn back on.
		/// </summary>
		private const int Flag_HasPrintable = 0x00000001;
		private const int Flag_GachaEnable = 0x00000002;

		public bool Enable
		{
			set
			{
				// Turning on re-enables only the buttons whose flag is set, so an unavailable
				// button stays disabled; turning off disables both buttons and closes any dialog.
				if (value)
				{
					if (this.flags_[Flag_HasPrintable])
					{
						buttonPrint_.Enable = true;
					}

					if (this.flags_[Flag_GachaEnable])
					{
						buttonGatcha_.Enable = true;
					}
				}
				else
				{
					buttonPrint_.Enable = false;
					buttonGatcha_.Enable = false;

					endDialog();
				}
			}
		}

		public bool Visible
		{
			set
			{
				if (value)
				{
					animatorPrint_.SetTrigger(MU3Static.AnimID_In);
					animatorGatcha_.SetTrigger(MU3Static.AnimID_In);
				}
				else
				{
					animatorPrint_.SetTrigger(MU3Static.AnimID_Out);
					animatorGatcha_.SetTrigger(MU3Static.AnimID_Out);
				}
			}
		}

		//----------------------------------------------------------

		// 初期化
		public void initialize()
		{
			mode_.set(State.Init);
		}

		// 強制終了
		public void end()
		{
			// Buttons are disabled and the dialog closed before the mode changes, so no further
			// click can report through onEnd_.
			this.Enable = false;
			mode_.set(State.End);
		}

		// ダイアログ終了
		public void endDialog()
		{
			if (null != dialog_)
			{
				// Clearing the field lets the gacha click and the next print click see that no
				// dialog is open; a second call does nothing.
				dialog_.end(true);
				dialog_ = null;
			}
		}

		private static bool findFreeGachaTicket(List<MU3UserItem> items, int gachaId)
		{
			MU3DataManager dataManager = ContextBase<CommonContext>.Instance.MU3DataManager;

			// Returns true at the first item that is a valid gacha ticket, holds at least
			// GachaTicketCost[0], has ticket data and names gachaId; an empty list or no match
			// gives false.
			int num = items.Count;
			for (int i = 0; i < num; ++i)
			{
				if (ItemType.GachaTicket != items[i].Type)
					continue;
				if (!items[i].IsValid || items[i].Stock < MU3Static.GachaTicketCost[0])
					continue;
				GachaTicketData tic = dataManager.getGachaTicket(items[i].ID);
				if (null == tic)
					continue;
				if (gachaId == tic.GachaName.GetID())
					return true;
			}
			return false;
		}

		//----------------------------------------------------------

		private void Start()
		{
			transButtonPrint_.disableImageComponent();

			this.flags_[Flag_HasPrintable] = MU3Context.Instance.User.HasPrintableCard;

			GameObject buttonObject = (GameObject)Utility.Instantiate(prefabButtonPrint_, transButtonPrint_);
			this.buttonPrint_ = buttonObject.GetComponent<MU3UIButton>();
			if (this.flags_[Flag_HasPrintable])
			{
				buttonPrint_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = (float)MU3UIImageChanger.TextureState.Default_0;
			}
			else
			{
				buttonPrint_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = (float)MU3UIImageChanger.TextureState.None;
			}
			buttonPrint_.Enable = false;
			buttonPrint_.OnClick = onClickPrint;

			transButtonGacha_.disableImageComponent();

			this.flags_[Flag_GachaEnable] = isGachaEnable();

			// The gacha button is built from the print prefab as well, and only the image pattern
			// set below tells the two apart.
			buttonObject = (GameObject)Utility.Instantiate(prefabButtonPrint_, transButtonGacha_);
			this.buttonGatcha_ = buttonObject.GetComponent<MU3UIButton>();
			if (this.flags_[Flag_GachaEnable])
			{
				buttonGatcha_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = (float)MU3UIImageChanger.TextureState.Default_1;
			}
			else
			{
				buttonGatcha_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = (float)MU3UIImageChanger.TextureState.EnableNone;
				pageIndex_.gameObject.SetActive(false);
			}
			this.buttonGatcha_.Enable = false;
			this.buttonGatcha_.OnClick = onClickGatcha;

			// existsGacha counts the whole gacha list; with none, the warning stays active and, if
			// the version check passed, the flag is cleared so Enable never turns the button on.
			if (existsGacha())
			{
				emptyGachaWarning_.SetActive(false);
			}
			else if (this.flags_[Flag_GachaEnable])
			{
				this.flags_[Flag_GachaEnable] = false;
				buttonGatcha_.GetComponentInChildren<MU3UIImageChanger>().patternNumber = (float)MU3UIImageChanger.TextureState.EnableGacha;
			}

			transArrowRight_.disableImageComponent();
			transArrowLeft_.disableImageComponent();

			GameObject b = (GameObject)Utility.Instantiate(prefabButtonArrow_, transArrowRight_);
			this.buttonRight_ = b.GetComponent<Button>();
			GameObject a = (GameObject)Utility.Instantiate(prefabButtonArrow_, transArrowLeft_);
			this.buttonLeft_ = a.GetComponent<Button>();
			// Both arrows come from one prefab, and the left one is turned 180 degrees; both stay
			// hidden until setBannerPage finds more than one page.
			this.buttonLeft_.transform.localRotation = Quaternion.Euler(0f, 0f, 180f);

			this.buttonRight_.gameObject.SetActive(false);
			this.buttonLeft_.gameObject.SetActive(false);

			// ここからガチャ情報の表示
			bool freeGachaPop = false;
			CommonContext context = ContextBase<CommonContext>.Instance;
			MU3GachaContext gachaContext = context.MU3GachaContext;
			List<MU3Gacha> list = gachaContext.GachaList;

			int numValid = 0;
			DateTime now = NetPacketUtil.LocalNow;
			List<MU3UserItem> items = MU3Context.Instance.User.Items;

			this.gachaList_ = new List<MU3Gacha>(8);
			int count = list.Count;
			for (int i = 0; i < count; ++i)
			{
				bool enable = true;
				if (MU3Static.GachaKind.Free == list[i].Kind)
				{
					enable = findFreeGachaTicket(items, list[i].ID);
					// A free gacha is kept only if the user holds a usable ticket; once a ticketed
					// one in its held period sets freeGachaPop, the !freeGachaPop test keeps later
					// gachas from clearing it.
					if (list[i].inHeldPeriod(now) && !freeGachaPop)
					{	// 一個でもhasTickedがあるガチャを表示できれば表示
						freeGachaPop = enable;
					}
				}

				// Every kept gacha, free or not, must also be in its notice period.
				if (list[i].inNoticePeriod(now) && enable)
				{
					++numValid;
					gachaList_.Add(list[i]);
				}
			}
			// Sorting after filtering fixes the order that setBannerPage pages through.
			gachaList_.Sort(MU3GachaContext.CompareGacha);

			freeGachaPop_.SetActive(freeGachaPop);

			//----------------------------------------------------------

			// 状態を確定させてから開始
			mode_ = new Mode<MU3_Topmenu_Top, State>(this);
		}

		private void Update()
		{
			// mode_ is null until Start, which Unity runs before the first Update.
			mode_.update();
		}

		//----------------------------------------------------------

		private void Init_Init()
		{
			int bannerNum = banners_.Length;
			// Rounds up to whole pages with at least one: 7 gachas over 3 banners gives 2 and then
			// 3, because 6 < 7; 6 gachas gives 2; 0 gachas gives 0 and then 1.
			int page = (gachaList_.Count / bannerNum);
			if ((page * bannerNum) < gachaList_.Count || page <= 0)
				++page;	// 最後のページに半端バナーあるなら+1

			pageIndex_.initialize(0, page);

			buttonLeft_.onClick.AddListener(onClickGachaBannerLeft);
			buttonRight_.onClick.AddListener(onClickGachaBannerRight);

			setBannerPage();

			animatorPrint_.SetTrigger(MU3Static.AnimID_In);
			animatorGatcha_.SetTrigger(MU3Static.AnimID_In);
		}

		private void Init_Proc()
		{
			AnimatorStateInfo info = animatorPrint_.GetCurrentAnimatorStateInfo(0);
			// Stays in Init until the print animator's layer 0 reaches Loop, which follows the In
			// trigger fired by Init_Init; the gacha animator is not checked.
			if (MU3Static.AnimID_Loop == info.shortNameHash)
			{
				mode_.set(State.Proc);
			}
		}

		private void End_Init()
		{
			animatorPrint_.SetTrigger(MU3Static.AnimID_Out);
			animatorGatcha_.SetTrigger(MU3Static.AnimID_Out);
		}

		//----------------------------------------------------------

		private void onClickPrint(MU3UIButton button)
		{
			MU3Context context = MU3Context.Instance;
			// Clicks are ignored once the header timer counter is -0.99 or below.
			if (context.UIHeader.Timer.Counter <= -0.99f)
				return;
			CommonContext zContext = ContextBase<CommonContext>.Instance;
			endDialog();
			dialog_ = context.createDialog(CommonStatic.CanvasLayer.Dialog);

			// A full print queue shows the limit dialog, which has no callback, and stops before
			// any credit check.
			if (context.PrintQueue.IsMaxReserved)
			{
				dialog_.initialize(MU3Dialog.Type.PrintLimit, (int)MU3Dialog.PrintLimitState.Max, null, -1f, 3);
				return;
			}

			// If credit covers one Credit1 game cost, the confirm dialog asks to print; otherwise
			// the insert dialog waits for credit.
			if (zContext.AMManager.Credit.isGameCostEnough(CardMaker.Common.AM.Credit.GameCost.Credit1, 1))
			{
				dialog_.initializeCredit((int)MU3Dialog.CreditState.Enough, onClickConfirmDialog, false);
			}
			else
			{
				dialog_.initializeCredit((int)MU3Dialog.CreditState.Insert, onClickCreditDialog, false);
			}
		}

		private void onClickConfirmDialog(MU3Dialog dialog, int selected)
		{
			// The dialog is closed before onEnd_ runs, so the handler sees no dialog open.
			endDialog();
			switch ((MU3Dialog.ConfirmState)selected)
			{
				case MU3Dialog.ConfirmState.OK:
					if (null != onEnd_)
						onEnd_(Result.PrintCard);
					break;
				case MU3Dialog.ConfirmState.Cancel:
					break;
			}
		}

		private void onClickCreditDialog(MU3Dialog dialog, int selected)
		{
			endDialog();
			switch ((MU3Dialog.CreditState)selected)
			{
				case MU3Dialog.CreditState.Enough:
					// Once credit is inserted, the print flow starts again from the top, so the
					// queue and the credit are checked again before the confirm dialog can appear.
					onClickPrint(null);
					break;
				case MU3Dialog.CreditState.Insert:
					break;
			}
		}

		//----------------------------------------------------------

		private void onClickGatcha(MU3UIButton button)
		{
			if (null != dialog_)
				return;

			if (null != onEnd_)
				onEnd_(Result.ToGatcha);
		}

		private static string toDateTimeString(DateTime to)
		{
			StringBuilder builder = ContextBase<CommonContext>.Instance.StringBuilder;
			// Dates at or after GachaMaxDate give an empty string, so those banners show no end
			// date. The shared builder is handed back empty.
			if (to < MU3Static.GachaMaxDate)
			{	// 時刻指定(12/31は無期限終了として扱う)
				builder.Append(to.ToString(MU3Static.GachaDateFormatString));
			}

			return builder.ToString();
		}

		private void setBannerPage()
		{
			MU3Context context = MU3Context.Instance;
			int page = pageIndex_.Page;
			int bannerNum = banners_.Length;
			// Page p shows the entries of gachaList_ from p times the banner count up to the end
			// of the list; with 3 banners and 7 gachas, page 2 shows entry 6 alone and hides the
			// other two banners.
			int st = (page * bannerNum);
			int end = Mathf.Min(st + bannerNum, gachaList_.Count);

			int count = 0;
			for (int i = st; i < end; ++i)
			{
				Sprite image = MU3ResourceManager.loadGachaBannerImage(gachaList_[i].ID, MU3ResourceManager.UIResourceSize.S);

				banners_[count].base_.SetActive(true);
				banners_[count].image_.sprite = image;
				banners_[count].textData_.text = toDateTimeString(gachaList_[i].EndDate);

				++count;
			}

			for (; count < banners_.Length; ++count)
			{	// ここまで来たらのこりは無効
				banners_[count].base_.SetActive(false);
			}

			// A single page needs no arrows; otherwise both arrows are shown and set to the
			// enabled animator state.
			if (pageIndex_.Total <= 1)
			{
				buttonLeft_.gameObject.SetActive(false);
				buttonRight_.gameObject.SetActive(false);
			}
			else
			{
				buttonLeft_.gameObject.SetActive(true);
				buttonRight_.gameObject.SetActive(true);

				buttonLeft_.GetComponent<Animator>().SetInteger(MU3Static.AnimID_State, MU3UIButton.State_Enable);
				buttonRight_.GetComponent<Animator>().SetInteger(MU3Static.AnimID_State, MU3UIButton.State_Enable);
			}
		}

		private void onClickGachaBannerLeft()
		{
			CommonContext context = ContextBase<CommonContext>.Instance;
			context.SoundManager.play(SoundManager.Project.MU3, 49, 1.0f, false, Priority.SE);

			// Going left from the first page wraps to the last page; going right from the last
			// page wraps to page 0 below.
			int page = pageIndex_.Page - 1;
			if (page < 0)
				page = pageIndex_.Total - 1;
			pageIndex_.Page = page;

			setBannerPage();
		}

		private void onClickGachaBannerRight()
		{
			CommonContext context = ContextBase<CommonContext>.Instance;
			context.SoundManager.play(SoundManager.Project.MU3, 49, 1.0f, false, Priority.SE);

			int page = pageIndex_.Page + 1;
			if (pageIndex_.Total <= page)
				page = 0;
			pageIndex_.Page = page;

			setBannerPage();
		}

		private static bool isGachaEnable()
		{
			CommonContext context = ContextBase<CommonContext>.Instance;
			CardMaker.Common.Version system = context.OperationManager.MU3CardMakerVersion;
			CardMaker.Common.Version final = context.MU3DataManager.DataConfig.CardMakerVersion;
			// Gacha is available when the machine's version is no newer than the card maker
			// version in the data config.
			return (system <= final);
		}

		public static bool existsGacha()
		{
			CommonContext context = ContextBase<CommonContext>.Instance;
			// Counts the unfiltered list, so it also counts free gachas with no ticket and gachas
			// outside their notice period.
			return (0 < context.MU3GachaContext.GachaList.Count);
		}

		[Serializable]
		public struct Banner
		{
			public GameObject base_;
			public Image image_;
			public TextMeshProUGUI textData_;
		}

		public enum Result
		{
			PrintCard = 0,
			ToGatcha,
		}

		/// <summary>
		/// States given to mode_: initialize sets Init, end sets End, and Init_Proc sets Proc.
		/// </summary>
		private enum State
		{
			None = 0,
			Init,
			Proc,
			Credit,
			End,
		}
	}
}
