/*
 * Holds the session-wide state for the maimai side of the card maker: the selling-card context, UI
 * header and footer, the current user, and the dialog prefab. Awake registers the single instance,
 * keeps it alive across scene loads, and builds the header and footer on canvases owned by
 * CommonContext, so CommonContext must already exist. Static helpers forward sound, camera, dialog
 * and resource calls to CommonContext and AssetBundleDB. Print-queue state from the header drives
 * the play timer, the game-over switch and the network-error dialog.
 */
namespace CardMaker.MAI {
	using System.Collections.Specialized;
	using System.Text;
	using UnityEngine;
	using UnityEngine.UI;
	using CardMaker.Common;
	using CardMaker.Common.AM;
	using CardMaker.Common.Sound;
	using CardMaker.MAI.DB;
	using CardMaker.MAI.MaiStudio;
	using Version = CardMaker.Common.Version;

	public class MAIContext : MonoBehaviour {
		[SerializeField]
		private GameObject prefabLogo_;
		[SerializeField]
		private GameObject prefabUserData_;
		[SerializeField]
		private GameObject prefabTimer_;
		[SerializeField]
		private GameObject prefabGameOver_;
		[SerializeField]
		private GameObject prefabPrinting_;
		[SerializeField]
		private GameObject prefabFooter_;
		[SerializeField]
		private GameObject prefabMAIDialog_;

		private const int Flag_LoginVoice = 1;
		private const int Flag_PrintTipsRequired = 2;
		private const int Flag_PrintTipsDisplayed = 4;

		/// <summary>
		/// Set in Awake and cleared by destroy or OnDestroy, so Exists is false before Awake runs
		/// and after teardown.
		/// </summary>
		private static MAIContext instance_ = null;
		private MAISellingCardContext sellingCardContext_ = new MAISellingCardContext();
		private MAIUIHeader header_ = new MAIUIHeader();
		private MAIUIFooter footer_ = null;
		private MAIUser user_ = new MAIUser();
		private BitVector32 flags_ = default(BitVector32);
		/// <summary>
		/// Static copy of the serialized dialog prefab so the static createDialog overloads can
		/// instantiate it; it is null until some instance has run Awake.
		/// </summary>
		private static GameObject staticPrefabMAIDialog_;

		public MAIContext() {
		}

		public static MAIContext Instance {
			get { return instance_; }
		}

		public static bool Exists {
			get { return (null != instance_); }
		}

		/// <summary>
		/// Forwards to User.Data, which reads 0 and ignores writes while its inner record is null.
		/// </summary>
		public int LastEmoneyBrand {
			get { return User.Data.LastEmoneyBrand; }
			set { User.Data.LastEmoneyBrand = value; }
		}

		public int LastEmoneyCredit {
			get { return User.Data.LastEmoneyCredit; }
			set { User.Data.LastEmoneyCredit = value; }
		}

		public static void destroy() {
			if (null != instance_) {
				Destroy(instance_.gameObject);
				instance_ = null;
			}
		}

		/// <summary>
		/// Uses the shared builder from CommonContext when it exists, otherwise a new empty
		/// builder.
		/// </summary>
		public static StringBuilder StringBuilder {
			get { return ContextBase<CommonContext>.Exists ? ContextBase<CommonContext>.Instance.StringBuilder : new StringBuilder(); }
		}

		public MAISellingCardContext SellingCardContext {
			get { return sellingCardContext_; }
		}

		public MAIPrintQueue PrintQueue {
			get { return header_.PrintQueue; }
		}

		public MAIUIHeader UIHeader {
			get { return header_; }
		}

		public MAIUIFooter UIFooter {
			get { return footer_; }
		}

		public MAIUser User {
			get { return user_; }
		}

		public static void unloadUnusedResources() {
			AssetBundleDB db = AssetBundleDB.getInstance(AssetBundleDB.Title.Maimai);
			db.unloadAll(false);
			Resources.UnloadUnusedAssets();
		}

		public static string convertToDisplayinSerial(string serialId) {
			// Pads the serial on the left to a multiple of four characters, then adds a space
			// after every fourth character, padding included. For "1234567890" (length 10): unit =
			// 12, two leading spaces make wordNum 2, and the output is "  12 3456 7890 " with a
			// trailing space.
			StringBuilder sb = MAIContext.Exists ? MAIContext.StringBuilder : new StringBuilder(32);
			// Rounds the length up to the next multiple of four, e.g. 10 becomes 12 and 8 stays 8.
			int unit = (serialId.Length + 3) & ~0x3;
			int wordNum = 0;
			for (int i = serialId.Length; i < unit; ++i) {
				sb.Append(' ');
				++wordNum;
			}
			for (int i = 0; i < serialId.Length; ++i) {
				sb.Append(serialId[i]);
				++wordNum;
				if (0 == (wordNum & 0x3)) {
					sb.Append(' ');
				}
			}
			return sb.ToString();
		}

		public static string convertToDisplayinVerCharaId(int cardId, int charaId) {
			StringBuilder sb = MAIContext.Exists ? MAIContext.StringBuilder : new StringBuilder(32);
			// Builds the fixed tag, the card's version string and the character's unique id
			// zero-padded to four digits.
			sb.AppendFormat("{0}{1}-{2:0000}", "[maimaiDX]",
			                MAIStudioHelper.cardIdToVersionStr(cardId),
			                MAIStudioHelper.charaIdToUniqueId(charaId));
			return sb.ToString();
		}

#region UpdateContext
		public void startPlay() {
			// While any print is reserved in the queue, neither the play date nor the bookkeeping
			// play time is recorded.
			if (0 < PrintQueue.NumReserved) {
				return;
			}
			User.updatePlayDate();
			var bookkeep = ContextBase<CommonContext>.Instance.AMManager.Backup.Bookkeep;
			bookkeep.startPlayTime(CommonStatic.Game.Maimai);
		}

		public void endPlay() {
			var bookkeep = ContextBase<CommonContext>.Instance.AMManager.Backup.Bookkeep;
			bookkeep.endPlayTime(CommonStatic.Game.Maimai);
		}
#endregion

		public static void initCamera(params Canvas[] canvasList) {
			Camera camera = ContextBase<CommonContext>.Instance.ContextUI.MainCamera;
			foreach (var nextCanvas in canvasList) {
				nextCanvas.worldCamera = camera;
			}
		}

		public static void playSE(int id) {
			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.MAI, id, 1.0f, false, Priority.SE);
		}

		public static void playCommonSE(int id) {
			ContextBase<CommonContext>.Instance.SoundManager.play(SoundManager.Project.Common, id, 1.0f, false, Priority.SE);
		}

		public static void playBGM(int id) {
			ContextBase<CommonContext>.Instance.playBGM(SoundManager.Project.MAI, id);
		}

		public static void stopBGM() {
			ContextBase<CommonContext>.Instance.stopBGM();
		}

#region TimerUpdate
		/* contexts for common timer */
		public void updateTimerState() {
			// Once every queued print has ended, the header timer is forced visible and unpaused
			// so the countdown can resume.
			if (PrintQueue.IsPrintAllEnd) {
				var timer = UIHeader.Timer;
				if (timer.State != CommonTimer.State_Visible) {
					timer.State = CommonTimer.State_Visible;
				}
				if (timer.Pause) {
					timer.Pause = false;
				}
			}
			// Game over is enabled only after all printing has ended.
			header_.EnableGameOver = PrintQueue.IsPrintAllEnd;
		}
#endregion

		public MAIDialog createNetworkErrorDialog(System.Action<MAIDialog, int> onClick) {
			// The NetworkErrored flag makes this run once per error. Later calls return null
			// instead of stacking dialogs.
			if (!PrintQueue.NetworkErrored) {
				PrintQueue.NetworkErrored = true;
				MAIDialog dialog = createDialog(CommonStatic.CanvasLayer.NetErrorDialog);
				// Reservations not yet sent to the server are cancelled. The message then says
				// whether prints are still running.
				PrintQueue.cancelUnqueriedReservations();
				TextID messageId = (PrintQueue.IsPrintAllEnd) ? TextID.ErrorNetServer : TextID.ErrorNetServerWaitPrint;
				dialog.initialize(messageId, 1, onClick, -1f, 3, onUpdateNetworkErrorDialog);
				// The OK button starts disabled. onUpdateNetworkErrorDialog enables it once the
				// queue reports it has stopped on the error.
				dialog.Button0.Enable = false;
				dialog.Button0.ButtonType = CommonDialogButton.Type.OK_Inactive;
				return dialog;
			}
			return null;
		}

		public static MAIDialog createDialog(CommonStatic.CanvasLayer layer = CommonStatic.CanvasLayer.Dialog) {
			var context = ContextBase<CommonContext>.Instance;
			// Returns null when CommonContext is missing or its Unity object has been destroyed.
			if (!context) {
				return null;
			}
			Canvas canvas = context.ContextUI.getCanvas(layer);
			return createDialog(canvas);
		}

		public static MAIDialog createDialog(Canvas canvas) {
			if (null == canvas) {
				return null;
			}
			var dialog = canvas.GetComponentInChildren<MAIDialog>();
			// Reuses a dialog already under this canvas unless it has ended, so only one live
			// dialog exists per canvas.
			if (null != dialog && !dialog.IsEnd) {
				return dialog;
			}
			if (!staticPrefabMAIDialog_) {
				return null;
			}
			GameObject dialogObj = CardMaker.Common.Utility.Instantiate(staticPrefabMAIDialog_, canvas.transform);
			return dialogObj.GetComponent<MAIDialog>();
		}

		public void onUpdateNetworkErrorDialog(MAIDialog dialog) {
			// Runs once: after enabling the button, the Enable check stops it from repeating. It
			// switches to the plain server-error text, then restarts the header timer with the
			// error timeout and no timeout callback.
			if (this.PrintQueue.IsEndOnNetworkError && !dialog.Button0.Enable) {
				dialog.Button0.Enable = true;
				dialog.Button0.ButtonType = CommonDialogButton.Type.OK;
				dialog.MainContent.text = TextIDEnum.getText(TextID.ErrorNetServer);
				dialog.Timeout = TimerIDEnum.getValue(TimerID.Error);
				UIHeader.Timer.OnTimeOut = null;
				UIHeader.Timer.start(TimerIDEnum.getValue(TimerID.Error));
			}
		}

		public bool isBlockLoginForPreviewUserVersion() {
			Version cardMakerVersion = MAIDataManager.GetInstance().DataConfig.CardMakerVersion;
			Version lastDataVersion = User.Preview.LastDataVersion;
			// Blocks login when the user's last data version falls in a different
			// five-minor-version group from the card maker's.
			return !isSameVersionAsCardMaker(cardMakerVersion, lastDataVersion);
		}

		public bool isNewUserVersionThanCardmaker() {
			Version cardMakerVersion = MAIDataManager.GetInstance().DataConfig.CardMakerVersion;
			Version lastDataVersion = User.Preview.LastDataVersion;
			return (cardMakerVersion < lastDataVersion);
		}

		public static bool isSameVersionAsCardMaker(Version versionA, Version versionB) {
			// Folds major and minor into one number and integer-divides by 5, so versions match
			// only within the same block of five minors. Example: 1.10 and 1.14 give 1010/5 = 202
			// and 1014/5 = 202, a match. 1.15 gives 203, no match.
			uint valueA = 1000 * versionA.Major + versionA.Minor;
			uint valueB = 1000 * versionB.Major + versionB.Minor;
			valueA = valueA / 5;
			valueB = valueB / 5;
			return valueA == valueB;
		}

		private void Awake() {
			// The instance is registered and the static prefab copied before initialize runs,
			// because anything created there may reach Instance.
			DontDestroyOnLoad(gameObject);
			instance_ = this;
			staticPrefabMAIDialog_ = prefabMAIDialog_;

			AssetBundleDB.initialize(AssetBundleDB.Title.Maimai);
			header_.initialize(prefabLogo_, prefabUserData_, prefabTimer_, prefabGameOver_, prefabPrinting_);
			initialize();
		}

		private void Update() {
		}

		private void OnDestroy() {
			// Clears the singleton only if this object is the registered one, so a stray duplicate
			// cannot unregister the live instance.
			if (this == instance_) {
				instance_ = null;
				sellingCardContext_ = null;
			}
			finalize();
		}

		private void initialize() {
			user_.LoginStatus = MAIStatic.LoginStatus.None;
			var canvas = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Main);
			// The footer is instantiated on CommonContext's main canvas and requires CommonContext
			// to exist during Awake.
			footer_ = CardMaker.Common.Utility.Instantiate(prefabFooter_, canvas.transform).GetComponent<MAIUIFooter>();
		}

		private void finalize() {}
	}
}
