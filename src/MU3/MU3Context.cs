/*
 * Holds per-session state as a singleton component: the header (which supplies the print queue),
 * the footer, the user, the selected card, the gacha roll count and five boolean flags packed into
 * one BitVector32. create makes a persistent GameObject whose Awake registers the instance,
 * initializes the MU3 asset bundle DB and the header, and instantiates the footer on the main
 * canvas. Static helpers cover serial display formatting, Thursday-based weekly date checks and
 * resource unloading. Instance methods tie the print and gacha limits, play-time bookkeeping, the
 * header timer and dialogs to the print queue's state.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Collections.Specialized;
using UnityEngine;
using CardMaker.MU3.DataStudio;
using CardMaker.Common;

namespace CardMaker.MU3
{
    public class MU3Context : MonoBehaviour
    {
        public struct LevelParam
        {
            public int level;
            public int attack;
        }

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
        private GameObject prefabCommonDialog_;

        /// <summary>
        /// Each flag is a distinct bit used as a BitVector32 mask, so the five properties below
        /// share one int without overlapping. A new flag needs the next unused power of two.
        /// </summary>
        private const int Flag_FirstLogin = 1;
        private const int Flag_PrintTipsRequired = 2;
        private const int Flag_PrintTipsDisplayed = 4;
        private const int Flag_ComicRequired = 8;
        private const int Flag_TimeExtendOnMenu = 16;

        private static MU3Context instance_ = null;

        private MU3UIHeader header_ = new MU3UIHeader();
        private MU3UIFooter footer_ = null;

        private MU3User user_ = new MU3User();

        private BitVector32 flags_ = new BitVector32();
        private DateTime homeDate_;

        public static MU3Context Instance
        {
            get
            {
                return instance_;
            }
        }

        public static bool Exists
        {
            get
            {
                return null != instance_;
            }
        }

        /* Scene Main */
        public static void create()
        {
            if (null != instance_)
            {
                destroy();
            }

            // AddComponent runs Awake immediately, which sets instance_ and performs all
            // initialization before this method returns.
            GameObject obj = new GameObject("MU3Context");
            instance_ = obj.AddComponent<MU3Context>();
        }

        public static void destroy()
        {
            if (null != instance_)
            {
                // Destroy is deferred, so instance_ is cleared here. OnDestroy then clears it only
                // if it still points to that object, which leaves a newer instance intact.
                Destroy(instance_.gameObject);
                instance_ = null;
            }
        }

        public static StringBuilder StringBuilder
        {
            get
            {
                // Borrows the shared builder from CommonContext when that context exists;
                // otherwise a fresh one is made on each access.
                return ContextBase<CommonContext>.Exists ? ContextBase<CommonContext>.Instance.StringBuilder : new StringBuilder();
            }
        }

        public MU3PrintQueue PrintQueue
        {
            get
            {
                return header_.PrintQueue;
            }
        }

        public int NumPrint
        {
            get
            {
                return PrintQueue.NumReserved;
            }
        }

        public int MaxPrint
        {
            get
            {
                return MU3Static.Settings.MaxPrints;
            }
        }

        /// <summary>
        /// True while the request fits, meaning numPrint plus the prints already reserved does not
        /// exceed MaxPrint. With MaxPrint 5 and 3 reserved, 2 more gives 5 and is allowed, while 3
        /// more gives 6 and is refused.
        /// </summary>
        public bool IsPrintCard(int numPrint)
        {
            if (numPrint + NumPrint > MaxPrint)
            {
                return false;
            }
            return true;
        }

        public int NumRollCard
        {
            get;
            set;
        }

        public int MaxRollCard
        {
            get
            {
                return MU3Static.Settings.MaxRollCards;
            }
        }

        /// <summary>
        /// Applies the same rule to gacha rolls, checking NumRollCard against MaxRollCard;
        /// clearCardCount resets the roll count along with the print queue.
        /// </summary>
        public bool IsRollGacha(int numRoll)
        {
            if (numRoll + NumRollCard > MaxRollCard)
            {
                return false;
            }
            return true;
        }
        public MU3UIHeader UIHeader
        {
            get
            {
                return header_;
            }
        }

        public MU3UIFooter UIFooter
        {
            get
            {
                return footer_;
            }
        }

        public MU3User User
        {
            get
            {
                return user_;
            }
        }

        public MU3UserCard SelectedCard
        {
            get;
            set;
        }

        public bool FirstLogin
        {
            get
            {
                return flags_[Flag_FirstLogin];
            }
            set
            {
                flags_[Flag_FirstLogin] = value;
            }
        }

        public bool PrintTipsDisplayed
        {
            get
            {
                return flags_[Flag_PrintTipsDisplayed];
            }
            set
            {
                flags_[Flag_PrintTipsDisplayed] = value;
            }
        }

        public bool PrintTipsRequired
        {
            get
            {
                return flags_[Flag_PrintTipsRequired];
            }
            set
            {
                flags_[Flag_PrintTipsRequired] = value;
            }
        }

        public bool ComicRequired
        {
            get
            {
                return flags_[Flag_ComicRequired];
            }
            set
            {
                flags_[Flag_ComicRequired] = value;
            }
        }

        public bool TimeExtendOnMenu
        {
            get
            {
                return flags_[Flag_TimeExtendOnMenu];
            }
            set
            {
                flags_[Flag_TimeExtendOnMenu] = value;
            }
        }

        public int CountHomeStartTimer
        {
            get;
            set;
        }

        public DateTime HomeDate
        {
            get
            {
                return homeDate_;
            }
        }

        /// <summary>
        /// The value lives on the user's data rather than on the context, so it follows whatever
        /// User.Data currently holds.
        /// </summary>
        public int LastEmoneyBrand
        {
            get
            {
                return User.Data.LastEmoneyBrand;
            }
            set
            {
                User.Data.LastEmoneyBrand = value;
            }
        }

        public int LastEmoneyCredit
        {
            get
            {
                return User.Data.LastEmoneyCredit;
            }
            set
            {
                User.Data.LastEmoneyCredit = value;
            }
        }

        public bool IsSupply
        {
            get;
            set;
        }

        /* Shared */
        public static void unloadUnusedResources()
        {
            // Unloads every MU3 asset bundle with unloadLoaded set to false, then releases unused
            // assets.
            AssetBundleDB.getInstance(AssetBundleDB.Title.MU3).unloadAll(unloadLoaded: false);
            Utility.unloadUnusedAssets();
        }

        /// <summary>
        /// Groups a serial into right-aligned blocks of four. pad is the length rounded up to a
        /// multiple of four, and the shortfall is prepended as spaces; a space then follows every
        /// fourth character, counting the padding. For example, "123456" gives pad 8 and two
        /// leading spaces, which produces "  12 3456 " with a trailing space.
        /// </summary>
        public static string convertToDisplayinSerial(string serialId)
        {
            StringBuilder strbld = Exists ? StringBuilder : new StringBuilder(32);
            int pad = (serialId.Length + 3) & (~0x3);
            int countPad = 0;
            for (int i = serialId.Length; i < pad; ++i)
            {
                strbld.Append(' ');
                ++countPad;
            }
            for (int i = 0; i < serialId.Length; ++i)
            {
                strbld.Append(serialId[i]);
                ++countPad;
                if (0 == (countPad & 0x3))
                {
                    strbld.Append(' ');
                }
            }
            string result = strbld.ToString();
            return result;
        }

        public void startPlay()
        {
            // Play time starts only when no prints are reserved and no gacha rolls are counted, so
            // calls made after something has been reserved or rolled do nothing.
            if (0 < PrintQueue.NumReserved || 0 < NumRollCard)
            {
                return;
            }

            CommonContext ct = ContextBase<CommonContext>.Instance;
            ct.AMManager.Backup.Bookkeep.startPlayTime(CommonStatic.Game.Ongeki);
        }

        /// <summary>
        /// Ends the Ongeki play-time record and reinitializes the shared interval timer.
        /// </summary>
        public void endPlay()
        {
            CommonContext ct = ContextBase<CommonContext>.Instance;
            ct.AMManager.Backup.Bookkeep.endPlayTime(CommonStatic.Game.Ongeki);
            ct.IntervalTimer.Initialize();
        }

        public void updateTimerState()
        {
            // Once every print has finished, the header timer is made visible and unpaused. Game
            // over is enabled only in that state.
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
            header_.EnableGameOver = PrintQueue.IsPrintAllEnd;
        }

        public void clearCardCount()
        {
            PrintQueue.clear();
            NumRollCard = 0;
        }

        public MU3Dialog createDialog(CommonStatic.CanvasLayer layer = CommonStatic.CanvasLayer.Dialog)
        {
            Canvas canvas = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(layer, true);
            MU3Dialog dialog = canvas.GetComponentInChildren<MU3Dialog>();
            // An existing dialog on this layer is reused while it has not ended; otherwise a new
            // one is instantiated from the prefab under that canvas.
            if (null != dialog && !dialog.IsEnd)
            {
                return dialog;
            }
            return Utility.Instantiate<MU3Dialog>(prefabCommonDialog_, canvas.transform);
        }

        // 通信エラー系
        public MU3Dialog createNetworkErrorDialog(Action<MU3Dialog, int> onClick)
        {
            // NetworkErrored latches on the first error, so later calls return null and only one
            // error dialog is created while the flag stays set.
            if (!PrintQueue.NetworkErrored)
            {
                PrintQueue.NetworkErrored = true;

                MU3Dialog dialog = MU3Context.Instance.createDialog(CommonStatic.CanvasLayer.NetErrorDialog);

                // エラー発生時は毎回キャンセル通信
                PrintQueue.cancelUnqueriedReservations();

                // The text depends on whether printing is still in progress when the error occurs.
                DB.TextID errorTextID =
                    PrintQueue.IsPrintAllEnd
                    ? DB.TextID.ErrorNetServer
                    : DB.TextID.ErrorNetServerWaitPrint;

                dialog.initialize(
                        errorTextID,
                        MU3Dialog.Num1,
                        onClick, -1.0f, 3, onUpdateNetworkErrorDialog
                        );
                // The OK button starts disabled and inactive. onUpdateNetworkErrorDialog enables
                // it once the print queue reports it has finished after the error.
                dialog.Button0.Enable = false;
                dialog.Button0.ButtonType = CommonDialogButton.Type.OK_Inactive;
                return dialog;
            }
            return null;
        }

        public void onUpdateNetworkErrorDialog(MU3Dialog dialog)
        {
            // The disabled-button check makes this switch happen only once. It enables OK,
            // replaces the text with the plain server error, sets the error timeout and restarts
            // the header timer without a timeout callback.
            if (PrintQueue.IsEndOnNetworkError && !dialog.Button0.Enable)
            {
                // エラー表示終了
                dialog.Button0.Enable = true;
                dialog.Button0.ButtonType = CommonDialogButton.Type.OK;
                dialog.MainContent.text = DB.TextIDEnum.getText(DB.TextID.ErrorNetServer);
                dialog.Timeout = DB.TimerIDEnum.getValue(DB.TimerID.Error);

                // タイムアウトで終わらないように除去
                UIHeader.Timer.OnTimeOut = null;
                UIHeader.Timer.start(DB.TimerIDEnum.getValue(DB.TimerID.Error), null, false, false, false);
            }
        }

        // 今週の木曜 
        public static DateTime toDate(DateTime dateTime)
        {
            // Drops the time of day, keeping only the year, month and day.
            return new DateTime(dateTime.Year, dateTime.Month, dateTime.Day);
        }

        private static readonly DateTime MinDate = DateTime.MinValue.AddDays(3.0);

        /// <summary>
        /// Steps back to the most recent Thursday on or before date, keeping its time. Friday and
        /// Saturday go back 1 and 2 days; Sunday to Wednesday go back DayOfWeek plus 3, so Monday
        /// (1) goes back 4. Thursdays and dates earlier than MinDate are returned unchanged.
        /// </summary>
        public static DateTime getLastThursday(DateTime date)
        {
            if (DayOfWeek.Thursday == date.DayOfWeek || date < MinDate) return date;
            int day;
            if ((int)DayOfWeek.Thursday < (int)date.DayOfWeek)
            {
                day = (int)date.DayOfWeek - (int)DayOfWeek.Thursday;
            }
            else
            {
                day = (int)date.DayOfWeek + 3;
            }
            return date.AddDays(-day);
        }

        /// <summary>
        /// Counts whole days, as TimeSpan.Days truncates, from the Thursday on or before origin. If
        /// origin is a Saturday, its Thursday is two days earlier, so the next Thursday gives 7 and
        /// returns true, while the Wednesday before it gives 6.
        /// </summary>
        public static bool check7DaysPassedFrom(DateTime now, DateTime origin)
        {
            DateTime lastThursday = getLastThursday(origin);
            int diff = (now - lastThursday).Days;
            return 7 <= diff;
        }

        /// <summary>
        /// Without a user gacha record, the bonus is available. Otherwise it is available when
        /// FiveGachaCount is zero or less. For RecoverFiveShotFlag gachas it is also available once
        /// seven days have passed from the Thursday on or before the daily gacha date, measured
        /// against the play log date with its time dropped, so availability returns on Thursdays.
        /// </summary>
        public bool hasRoll5SRBonus(int gachaId)
        {
            MU3UserGacha gacha = User.getUserGacha(gachaId, false);
            if (null == gacha) return true;

            GachaData gachaData = ContextBase<CommonContext>.Instance.MU3DataManager.getGacha(gachaId);
            DateTime todayGachaDate = Instance.User.PlayLogDate;
            todayGachaDate = new DateTime(todayGachaDate.Year, todayGachaDate.Month, todayGachaDate.Day);

            if (null != gachaData && GachaType.RecoverFiveShotFlag == gachaData.Type)
            {
                DateTime lastGachaDate = toDate(gacha.DailyGachaDate);
                return 0 >= gacha.FiveGachaCount || check7DaysPassedFrom(todayGachaDate, lastGachaDate);
            }
            return 0 >= gacha.FiveGachaCount;
        }

        private struct Banner
        {
            public ulong id_;
            public Sprite sprite_;

            public Banner(ulong id, Sprite sprite)
            {
                id_ = id;
                sprite_ = sprite;
            }
        }

        /// <summary>
        /// Orders banners by ascending id, returning 0 when ids are equal; this overload compares a
        /// banner with a bare id.
        /// </summary>
        private static int compareBanner(Banner banner, ulong id)
        {
            if (id == banner.id_) return 0;
            return banner.id_ < id ? -1 : 1;
        }

        private static int compareBanner(Banner banner0, Banner banner1)
        {
            if (banner0.id_ == banner1.id_) return 0;
            return banner0.id_ < banner1.id_ ? -1 : 1;
        }

        public void updateHomeDateTime()
        {
            // Stores the local date at midnight.
            homeDate_ = NetPacketUtil.LocalNow.Date;
        }

        /* Unity Callbacks */
        private void Awake()
        {
            // DontDestroyOnLoad keeps the context across scene loads, and setting instance_ here
            // lets Instance work during the rest of Awake and initialize.
            DontDestroyOnLoad(gameObject);
            instance_ = this;

            List<string> optionPath = ContextBase<CommonContext>.Instance.MU3DataManager.OptionPath;
            AssetBundleDB.initialize(AssetBundleDB.Title.MU3, optionPath);

            header_.initialize(prefabLogo_, prefabUserData_, prefabTimer_, prefabGameOver_, prefabPrinting_);
            initialize();
        }

        private void OnDestroy()
        {
            if (this == instance_)
            {
                instance_ = null;
            }
        }

        /* Private Methods */
        private void initialize()
        {
            // Resets the roll count and the home countdown, marks the user as not logged in and
            // creates the footer under the Main canvas layer.
            NumRollCard = 0;
            CountHomeStartTimer = DB.TimerIDEnum.getValue(DB.TimerID.Home);

            user_.LoginStatus = MU3Static.LoginStatus.None;

            Canvas headerCanvas = ContextBase<CommonContext>.Instance.ContextUI.getCanvas(CommonStatic.CanvasLayer.Main, true);
            footer_ = Utility.Instantiate(prefabFooter_, headerCanvas.transform).GetComponent<MU3UIFooter>();
        }
    }
}
