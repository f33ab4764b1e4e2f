/*
 * Holds the per-session state of this game's card-making flow as a singleton component that
 * survives scene loads. That state is the header UI with its print queue and timer, the footer UI,
 * the logged-in user and two bit flags. Awake publishes the instance, keeps the dialog prefab for
 * the static dialog factory, and builds the header and footer, so CommonContext and its canvases
 * must already exist. Other code reaches play bookkeeping, BGM, the network error dialog and the
 * version checks through Instance, checking Exists first where the component may be gone.
 */
using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.CHU;
using CardMaker.CHU.DB;
using System.Collections.Specialized;
using System.Text;
using UnityEngine;

namespace CardMaker.CHU
{
	public class CHUContext : MonoBehaviour
	{
		[SerializeField]
		private GameObject prefabLogo_ = null;
		[SerializeField]
		private GameObject prefabUserData_ = null;
		[SerializeField]
		private GameObject prefabTimer_ = null;
		[SerializeField]
		private GameObject prefabGameOver_ = null;
		[SerializeField]
		private GameObject prefabPrinting_ = null;
		[SerializeField]
		private GameObject prefabFooter_ = null;

		[SerializeField]
		private GameObject prefabCHUDialog_ = null;

		/// <summary>
		/// These are bit masks for the BitVector32 indexer, not bit positions: 1 selects bit 0 and
		/// 4 selects bit 2.
		/// </summary>
		private const int Flag_LoginVoice = 1;
		private const int Flag_PrintTipsDisplayed = 4;

		/// <summary>
		/// Awake sets this, and OnDestroy or destroy clears it. A later instance's Awake overwrites
		/// it without any check.
		/// </summary>
		private static CHUContext instance_ = null;
		/// <summary>
		/// A static copy of the serialized prefab, so the static createCHUDialog overloads can
		/// instantiate it. It stays null until some instance has run Awake.
		/// </summary>
		private static GameObject staticPrefabCHUDialog_ = null;

		private CHUUIFooter footer_ = null;
		private CHUUIHeader header_ = new CHUUIHeader();
		private CHUUser user_ = new CHUUser();

		private BitVector32 flags_ = new BitVector32(0);

		public CHUContext()
		{
		}

		public static CHUContext Instance
		{
			get { return instance_; }
		}
		public static bool Exists
		{
			get { return null != instance_; }
		}
		/// <summary>
		/// Destroys the GameObject and clears the field at once, without waiting for OnDestroy;
		/// calling it again is harmless.
		/// </summary>
		public static void destroy()
		{
			if (null != instance_)
			{
				GameObject.Destroy(instance_.gameObject);
				instance_ = null;
			}
		}

		public StringBuilder StringBuilder
		{
			// Gives CommonContext's builder when that context exists. Otherwise each read returns
			// a new builder, so two reads need not give the same object.
			get { return CommonContext.Exists ? CommonContext.Instance.StringBuilder : new StringBuilder(); }
		}
		public CHUPrintQueue PrintQueue
		{
			get { return header_.PrintQueue; }
		}
		public CHUUIHeader UIHeader
		{
			get{ return header_; }
		}
		public CHUUIFooter UIFooter
		{
			get { return footer_; }
		}
		public CHUUser User
		{
			get { return user_; }
		}
		public bool LoginVoicePlayed
		{
			get { return flags_[Flag_LoginVoice]; }
			set { flags_[Flag_LoginVoice] = value; }
		}
		public bool PrintTipsDisplayed
		{
			get { return flags_[Flag_PrintTipsDisplayed]; }
			set { flags_[Flag_PrintTipsDisplayed] = value; }
		}

		/// <summary>
		/// Both e-money properties read and write the user's e-money record directly; nothing is
		/// stored here.
		/// </summary>
		public int LastEmoneyBrand
		{
			get { return User.UserEmoney.emoneyBrand; }
			set { User.UserEmoney.emoneyBrand = value; }
		}
		public int LastEmoneyCredit
		{
			get { return User.UserEmoney.emoneyCredit; }
			set { User.UserEmoney.emoneyCredit = value; }
		}

		public static void unloadUnusedResources()
		{
			AssetBundleDB.getInstance(AssetBundleDB.Title.Chunithm).unloadAll(false);
			Resources.UnloadUnusedAssets();
		}

		/// <summary>
		/// Throws on a null serialId. Spaces are added so the last character closes a group of
		/// four; empty input gives an empty string.
		/// </summary>
		public static string convertToDisplayinSerial( string serialId )
		{
			StringBuilder result = Exists ? Instance.StringBuilder : new StringBuilder(32);
			// Rounds the length up to a multiple of 4: 6 becomes 8, and 8 stays 8.
			int semiLen	= (serialId.Length + 3) & ~3;
			int counter	= 0;
			// The leading padding counts toward the counter, so group boundaries are measured from
			// the padded start.
			for( int i = serialId.Length; i < semiLen; ++i )
			{
				result.Append(' ');
				++counter;
			}
			
			for( int i = 0; i < serialId.Length; ++i )
			{
				result.Append(serialId[i]);
				++counter;
				// A space follows every fourth position, the last group included. So "ABCDEF"
				// gives "  AB CDEF " and "ABCDEFGH" gives "ABCD EFGH ".
				if( 0 == (counter & 3) )
				{
					result.Append(' ');
				}
			}

			return(result.ToString());
		}
		public void startPlay()
		{
			// While the print queue holds any reservation, neither the play date nor the
			// bookkeeping start time is touched.
			if (0 < PrintQueue.NumReserved)
			{
				return;
			}
			User.updatePlayDate();
			CommonContext.Instance.AMManager.Backup.Bookkeep.startPlayTime(CommonStatic.Game.Chunithm);
		}
		public void endPlay()
		{
			// Records the end time every time it is called, with no reservation check.
			CommonContext.Instance.AMManager.Backup.Bookkeep.endPlayTime(CommonStatic.Game.Chunithm);
		}

		public void playBGM(int id)
		{
			CommonContext.Instance.playBGM(SoundManager.Project.CHU, id);
		}
		public void stopBGM()
		{
			CommonContext.Instance.stopBGM();
		}
		public void updateTimerState()
		{
			// Once every print has ended, the header timer is forced visible and resumed.
			if (PrintQueue.IsPrintAllEnd)
			{
				CommonTimer timer = UIHeader.Timer;
				if (CommonTimer.State_Visible != timer.State)
				{
					timer.State = CommonTimer.State_Visible;
				}
				if (timer.Pause)
				{
					timer.Pause = false;
				}
			}
			// The game-over element is enabled exactly while IsPrintAllEnd holds.
			header_.EnableGameOver = PrintQueue.IsPrintAllEnd;
		}

		public CHUDialog createNetworkErrorDialog( System.Action<CHUDialog, int> onClick )
		{
			// NetworkErrored makes this one-shot. The first call marks the queue, builds the
			// dialog and returns it; later calls return null while the flag stays set.
			if (!PrintQueue.NetworkErrored)
			{
				PrintQueue.NetworkErrored = true;

				CHUDialog dialog = createCHUDialog(CommonStatic.CanvasLayer.NetErrorDialog);

				PrintQueue.cancelUnqueriedReservations();

				// When printing has all ended, the plain server error is shown; otherwise the
				// variant that waits for printing is shown.
				TextID textID = PrintQueue.IsPrintAllEnd ? TextID.ErrorNetServer : TextID.ErrorNetServerWaitPrint;
				dialog.initialize(textID, 1, onClick, -1.0f, 3, onUpdateNetworkErrorDialog);
				// The OK button starts disabled and inactive, so the dialog can't be dismissed
				// until onUpdateNetworkErrorDialog turns it on.
				dialog.Button0.Enable		= false;
				dialog.Button0.ButtonType	= CommonDialogButton.Type.OK_Inactive;
				return dialog;
			}
			return null;
		}
		/// <summary>
		/// Returns null when CommonContext is missing or destroyed, which the Unity object bool
		/// test catches. Otherwise it uses that context's canvas for the layer.
		/// </summary>
		public static CHUDialog createCHUDialog(CommonStatic.CanvasLayer layer = CommonStatic.CanvasLayer.Dialog)
		{
			CommonContext commonContext = CommonContext.Instance;
			if (!commonContext)
			{
				return null;
			}
			Canvas canvas = commonContext.ContextUI.getCanvas(layer);
			return createCHUDialog(canvas);
		}
		public static CHUDialog createCHUDialog(Canvas canvas)
		{
			if (null == canvas)
			{
				return null;
			}
			// An unfinished dialog already on the canvas is returned instead of a second one being
			// made, so a caller may receive a dialog that was set up elsewhere.
			CHUDialog dialog = canvas.GetComponentInChildren<CHUDialog>();
			if (null != dialog && !dialog.IsEnd)
			{
				return dialog;
			}
			// Null when no instance has run Awake or its prefab field was left empty.
			if (!staticPrefabCHUDialog_)
			{
				return null;
			}
			GameObject obj = Utility.Instantiate(staticPrefabCHUDialog_, canvas.transform);
			return obj.GetComponent<CHUDialog>();
		}

		public void onUpdateNetworkErrorDialog(CHUDialog dialog)
		{
			// The body runs once, because the enabled button makes the test fail afterwards. It
			// swaps in the plain server error text and gives the dialog the error timeout.
			if (PrintQueue.IsEndOnNetworkError && !dialog.Button0.Enable)
			{
				dialog.Button0.Enable			= true;
				dialog.Button0.ButtonType		= CommonDialogButton.Type.OK;
				dialog.MainContent.text			= TextIDEnum.getText(TextID.ErrorNetServer);
				dialog.Timeout					= TimerIDEnum.getValue(TimerID.Error);

				// The old timeout handler is dropped, then the header timer restarts with the same
				// error duration and no handler.
				UIHeader.Timer.OnTimeOut = null;
				UIHeader.Timer.start(TimerIDEnum.getValue(TimerID.Error), null);
			}
		}

		/// <summary>
		/// Versions are compared in buckets of five minor steps. For example, 2.10 gives 2010/5 =
		/// 402 and 2.14 gives 402, so login is allowed; 2.15 gives 403, so it is blocked.
		/// </summary>
		public bool isBlockLoginForPreviewUserVersion()
		{
			Version cardMakerVersion	= CommonContext.Instance.CHUDataManager.DataConfig.CardMakerVersion;
			Version userVersion			= User.Preview.LastDataVersion;
			uint	cardMakerMajorMinor	= ((cardMakerVersion.Major * 1000) + cardMakerVersion.Minor);
			uint	userMajorMinor		= ((userVersion.Major * 1000) + userVersion.Minor);
			cardMakerMajorMinor			/= 5;
			userMajorMinor				/= 5;
			return (cardMakerMajorMinor!=userMajorMinor);
		}
		/// <summary>
		/// True only when the user's last data version is strictly newer than the card maker's.
		/// </summary>
		public bool isNewUserVersionThanCardmaker()
		{
			Version cardMakerVersion = CommonContext.Instance.CHUDataManager.DataConfig.CardMakerVersion;
			Version userVersion = User.Preview.LastDataVersion;
			return (cardMakerVersion < userVersion);
		}

		/// <summary>
		/// Printed wins over Get, so a printed card that is also owned shows as Printed.
		/// </summary>
		public CHUStatic.CardIcon getCardIconByCardId( CHUUser user, int cardID )
		{
			if (user.isPrintedCard(cardID))
			{
				return CHUStatic.CardIcon.Printed;
			}
			else if (user.hasUserCharaByCard(cardID))
			{
				return CHUStatic.CardIcon.Get;
			}
			return CHUStatic.CardIcon.None;
		}
		/// <summary>
		/// The precedence is New, then Printed, then Get, then None.
		/// </summary>
		public CHUStatic.CardIcon getCardIconByIndex( CHUGachaRollInfo gachaRollInfo, int rollIdx )
		{
			if (gachaRollInfo.isNewChara(rollIdx))
			{
				return CHUStatic.CardIcon.New;
			}
			else if (gachaRollInfo.isPrintedCard(rollIdx))
			{
				return CHUStatic.CardIcon.Printed;
			}
			else if (gachaRollInfo.isGetChara(rollIdx))
			{
				return CHUStatic.CardIcon.Get;
			}
			return CHUStatic.CardIcon.None;
		}

		 private void Awake()
		 {
			 // DontDestroyOnLoad keeps the instance, and with it the user and print queue, across
			 // scene changes.
			 DontDestroyOnLoad(gameObject);
			instance_ = this;
			staticPrefabCHUDialog_ = prefabCHUDialog_;

			AssetBundleDB.initialize(AssetBundleDB.Title.Chunithm);

			header_.initialize
			(
				prefabLogo_,
				prefabUserData_,
				prefabTimer_,
				prefabGameOver_,
				prefabPrinting_
			);
			// initialize reads CommonContext.Instance and its main canvas, so CommonContext must
			// be awake before this component.
			initialize();
		}
		private void Update()
		{
		}

		private void OnDestroy()
		{
			// Only the published instance clears the static field, so destroying a stray duplicate
			// leaves the singleton in place.
			if (this == instance_)
			{
				instance_ = null;
			}

			finalize();
		}

		private void initialize()
		{
			user_.LoginStatus = CHUStatic.LoginStatus.None;

			// create footer UI
			Canvas canvas = CommonContext.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Main);
			// The footer is a child of the shared main canvas, not of this object.
			footer_ = Utility.Instantiate(prefabFooter_, canvas.transform).GetComponent<CHUUIFooter>();
		}
		private void finalize()
		{
		}
	}

}
