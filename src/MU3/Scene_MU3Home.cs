/*
 * Runs the home screen as a state machine. After the footer intro, the first visit converts gacha
 * SelectPoint into AlmityJewel, uploads the result and shows event notices, while later visits go
 * straight to Tips. From there the flow passes through the tips dialog, an optional comic and the
 * supply flow, then settles in Proc, where the top and gacha pages slide between each other. mode_
 * holds the current State and is ticked in Update, handlers named after a state with _Init, _Proc
 * or _Term hold each step, and callbacks from dialogs, the header timer and both pages call
 * mode_.set to move on. Leaving loads MU3CardList, MU3Gacha or MU3End additively, then waits
 * TimeEnd seconds before unloading this scene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace CardMaker.MU3
{
    /// <summary>
    /// ユーザーのホーム画面
    /// </summary>
    public class Scene_MU3Home : MonoBehaviour
    {
        /// <summary>
        /// シーンのステート
        /// </summary>
        private enum State
        {
            /// <summary>
            /// Each value names one step of the home flow; the per-state handlers below are named
            /// after these values.
            /// </summary>
            Init,
            ConvUpsert,
            ConvDialog,
            Info,
            InfoProc,
            Supply,
            Tips,
            Comic,
            Proc,
            Send,
            ToGacha,
            ToTop,
            Load,
            End,
            GameEnd,
            NetworkError
        }

        [SerializeField]
        private Canvas canvas_ = null;
        [SerializeField]
        private Canvas canvasBG_ = null;

        /// <summary>
        /// TOPメニューのヘッダ部
        /// </summary>
        [SerializeField]
        private MU3_Topmenu_Header topMenuHeader_ = null;

        /// <summary>
        /// TOPメニュー
        /// </summary>
        [SerializeField]
        private MU3_Topmenu_Top topMenuTop_ = null;

        /// <summary>
        /// ガチャページ
        /// </summary>
        [SerializeField]
        private MU3_Topmenu_Gacha topMenuGacha_ = null;

        /// <summary>
        /// 背景アニメーション
        /// </summary>
        [SerializeField]
        private Animator animBackground_ = null;

        /// <summary>
        /// 案内ダイアログ
        /// </summary>
        [SerializeField]
        private GameObject prefabInfoDialog_ = null;

        /// <summary>
        /// 注意書き
        /// </summary>
        [SerializeField]
        private GameObject prefabTips_ = null;

        /// <summary>
        /// 漫画
        /// </summary>
        [SerializeField]
        private GameObject prefabComicDialog_ = null;

        private const float TimePageTransition = 1.1f;
        /// <summary>
        /// X of the top page while the gacha page is shown; the gacha page itself is parked at
        /// +1100 (a literal in Start and ToTop_Proc) while the top page is shown.
        /// </summary>
        private const float PagePositionLeft = -1100f;
        /// <summary>
        /// Seconds that End_Proc and GameEnd_Proc wait after triggering the out animation before
        /// unloading the scene.
        /// </summary>
        private const float TimeEnd = 0.5f;
        /// <summary>
        /// Each gacha can show up to this many notice images, loaded with texture numbers 1 and 2.
        /// </summary>
        private const int MaxInformationSub = 2;
        /// <summary>
        /// Seconds an information dialog may stay open before InfoProc_Proc destroys it.
        /// </summary>
        private const float WaitInfoTime = 10f;
        private const float WaitConvertTime = 10f;
        private const float TipsWaitTime = 10f;

        /// <summary>
        /// Holds the current State; it is created last in Start, so every field it relies on is
        /// already wired before the first Update ticks it.
        /// </summary>
        private Common.Mode<Scene_MU3Home, State> mode_;
        /// <summary>
        /// The one dialog this scene owns; onEndTop and onEndGacha ignore page results while it is
        /// non-null, and endDialog closes it and clears it.
        /// </summary>
        private MU3Dialog dialog_;
        private MU3UIFooter footer_;
        /// <summary>
        /// Shared timer: it counts up in InfoProc, End and GameEnd and counts down in Tips and
        /// Supply; Comic_Init reads whatever Tips left in it.
        /// </summary>
        private float time_;
        /// <summary>
        /// Captured once on the first visit and used for every period check, so conversion and
        /// notices judge against the same moment.
        /// </summary>
        private System.DateTime localNow_;

        /// <summary>
        /// AlmityJewel before conversion; OnFinishConvUpsert compares against it to decide whether
        /// the result dialog is needed.
        /// </summary>
        private int convPrePoint_;
        /// <summary>
        /// Sum of SelectPoint over all convertible gachas; zero means there is nothing to convert
        /// and no packet is built.
        /// </summary>
        private int convPoint_;
        /// <summary>
        /// Built in ConvUpsert_Init, polled by ConvUpsert_Proc and dropped in ConvUpsert_Term.
        /// </summary>
        private Packet convUpsertPacket_;

        /// <summary>
        /// Index into GachaList of the gacha whose notices are being handled; it only moves
        /// forward, so each gacha is examined once per visit.
        /// </summary>
        private int currentInfo_;
        /// <summary>
        /// Image index within that gacha, from 0 to MaxInformationSub - 1; the texture number
        /// actually loaded is this value plus one.
        /// </summary>
        private int currentInfoSub_;

        /// <summary>
        /// 初期化
        /// </summary>
        private void Start()
        {
            // Both canvases render through the shared main camera.
            Common.ContextUI contextUI = Common.ContextBase<Common.CommonContext>.Instance.ContextUI;
            canvas_.worldCamera = contextUI.MainCamera;
            canvasBG_.worldCamera = contextUI.MainCamera;
            contextUI.Background = Common.ContextUI.BackType.No00;

            MU3Context mu3Context = MU3Context.Instance;
            mu3Context.User.GachaRollInfo.clear();

            MU3UIHeader header = mu3Context.UIHeader;
            header.DispGameOver = false;
            header.ShowUserData = true;
            header.ShowLogo = true;
            // A pending menu time extension is consumed once and the countdown restarts from the
            // full Home value; otherwise the saved CountHomeStartTimer is used, for example the
            // seconds stored by a Send result in onEndGacha.
            if (mu3Context.TimeExtendOnMenu)
            {
                mu3Context.TimeExtendOnMenu = false;
                mu3Context.CountHomeStartTimer = DB.TimerIDEnum.getValue(DB.TimerID.Home);
            }
            header.Timer.start(DB.TimerIDEnum.getValue(DB.TimerID.Home), mu3Context.CountHomeStartTimer, onTimeOutHome, true, true, false);

            // Park the gacha page off to the right at x = 1100, so only the top page is in view.
            Vector3 pos = topMenuGacha_.transform.localPosition;
            pos.x = 1100f;
            topMenuGacha_.transform.localPosition = pos;

            // The OK button stays hidden and disabled on this screen, and the page header stays
            // disabled until toProc.
            footer_ = mu3Context.UIFooter;
            footer_.EnableButtonOK = false;
            footer_.ShowButtonOK = false;
            topMenuHeader_.Enable = false;

            mode_ = new Common.Mode<Scene_MU3Home, State>(this);
        }

        /// <summary>
        /// プロパティの定期処理
        /// </summary>
        private void Update()
        {
            mode_.update();

            // Timer state is refreshed only while the user is on the menu pages, not during the
            // intro, the dialogs or page transitions.
            if (mode_.@get() == State.Proc)
            {
                MU3Context mu3Context = MU3Context.Instance;
                mu3Context.updateTimerState();
            }
        }

        private void OnDestroy()
        {
            // Release assets that are no longer referenced, such as notice sprites, once the scene
            // is gone.
            Common.Utility.unloadUnusedAssets();
        }

        /// <summary>
        /// Closes the owned dialog, if any, and clears dialog_, so the page callbacks are no longer
        /// blocked by it.
        /// </summary>
        private void endDialog()
        {
            if (null != dialog_)
            {
                dialog_.end(true);
                dialog_ = null;
            }
        }

        /// <summary>
        /// Resets both pages, plays the background in animation and starts the footer; Init_Proc
        /// then waits for the footer to finish.
        /// </summary>
        private void Init_Init()
        {
            time_ = 0f;

            topMenuHeader_.State = MU3_Topmenu_Header.State_Init;
            topMenuTop_.initialize();
            topMenuGacha_.initialize(topMenuHeader_);
            topMenuTop_.Enable = false;
            topMenuGacha_.Enable = false;

            animBackground_.SetTrigger(MU3Static.AnimID_In);
            footer_.start();
        }

        private void Init_Proc()
        {
            // Nothing happens until the footer intro has ended.
            if (footer_.isInEnd())
            {
                MU3Context mu3Context = MU3Context.Instance;
                // FirstLogin is set here, so conversion and notices run only on the first entry to
                // this scene; later entries go straight to Tips.
                if (!mu3Context.FirstLogin)
                {
                    mu3Context.FirstLogin = true;

                    // Freeze the clock for this visit's conversion and notice checks.
                    localNow_ = System.DateTime.Now;

                    currentInfo_ = 0;
                    mode_.@set(State.ConvUpsert);
                }
                else
                {
                    mode_.@set(State.Tips);
                }
            }
        }

        /// <summary>
        /// Makes two passes over GachaList with the same filter: the first sums SelectPoint and
        /// counts eligible gachas to size the arrays, the second fills them and credits the jewels.
        /// Example: two in-period gachas with 3 and 0 points give convPoint_ = 3 and pointsNum = 1,
        /// so the arrays have length 1.
        /// </summary>
        private void ConvUpsert_Init()
        {
            MU3User mu3User = MU3Context.Instance.User;
            IList<MU3Gacha> gachaList = Common.ContextBase<Common.CommonContext>.Instance.MU3GachaContext.GachaList;

            convPoint_ = 0;
            convPrePoint_ = mu3User.Data.AlmityJewel;

            int pointsNum = 0;
            foreach (MU3Gacha gacha in gachaList)
            {
                //現在日時が交換期間内かの判断
                if (!gacha.inConvertPeriod(localNow_))
                {
                    continue;
                }

                //指定された筐体ガチャIDで筐体ガチャを取得
                MU3UserGacha userGacha = mu3User.getUserGacha(gacha.ID, false);
                if (userGacha == null)
                {
                    continue;
                }
                if (userGacha.SelectPoint == 0)
                {
                    continue;
                }

                convPoint_ += userGacha.SelectPoint;
                pointsNum++;
            }

            // Nothing to convert, so the upload is skipped and the flow goes to the notices.
            if (convPoint_ == 0)
            {
                mode_.@set(State.Info);
                return;
            }
            MU3UserGacha[] gachas = new MU3UserGacha[pointsNum];
            int[] selectPoint = new int[pointsNum];
            int[] addAlmity = new int[pointsNum];

            int pos = 0;
            foreach (MU3Gacha gacha in gachaList)
            {
                //現在日時が交換期間内かの判断
                if (!gacha.inConvertPeriod(localNow_))
                {
                    continue;
                }

                //指定された筐体ガチャIDで筐体ガチャを取得
                MU3UserGacha userGacha = mu3User.getUserGacha(gacha.ID, false);
                if (userGacha == null)
                {
                    continue;
                }
                if (userGacha.SelectPoint == 0)
                {
                    continue;
                }

                // UseSelectPoint keeps the converted amount after SelectPoint is cleared, and
                // addAlmity stores the measured gain in AlmityJewel, not the raw points, so it
                // reflects whatever addGachaBonusAlmity applied.
                gachas[pos] = userGacha;
                selectPoint[pos] = userGacha.SelectPoint;
                userGacha.UseSelectPoint = userGacha.SelectPoint;

                //追加前のアルミティ数
                int preAlmityJewel = mu3User.Data.AlmityJewel;
                //ユーザーの所持アルミティを加算して再計算する。
                mu3User.Data.addGachaBonusAlmity(userGacha.SelectPoint);

                //加算分取得
                addAlmity[pos] = mu3User.Data.AlmityJewel - preAlmityJewel;
                //交換したので0クリア。
                userGacha.SelectPoint = 0;

                pos++;
                // The break stops writes past the arrays sized by the first pass.
                if (pos == pointsNum)
                {
                    break;
                }
            }

            // The packet carries the user plus parallel arrays, where index i gives the gacha, the
            // points taken from it and the jewels they added.
            convUpsertPacket_ = new PacketUpsertUserSelectGacha(mu3User, gachas, selectPoint, addAlmity);
        }

        private void OnFinishConvUpsert()
        {
            MU3User mu3User = MU3Context.Instance.User;
            // If the jewel count did not change, for example because the bonus added 0, the result
            // dialog is skipped.
            if (convPrePoint_ == mu3User.Data.AlmityJewel)
            {
                mode_.@set(State.Info);
            }
            else
            {
                mode_.@set(State.ConvDialog);
            }
        }

        /// <summary>
        /// Polls the upload each frame: Done moves on, Error opens the network error dialog, and
        /// any other state keeps waiting.
        /// </summary>
        private void ConvUpsert_Proc()
        {
            //ポイントガチャ情報をアップサート
            Common.PacketBase.State state = convUpsertPacket_.proc();
            switch (state)
            {
                case Common.PacketBase.State.Done:
                    OnFinishConvUpsert();
                    break;
                case Common.PacketBase.State.Error:
                    toNetworkError();
                    break;
                default:
                    break;
            }
        }

        private void ConvUpsert_Term()
        {
            convUpsertPacket_ = null;
        }

        private void onClickConvertSelectPoint(MU3Dialog dialog, int selected)
        {
            // Any button on the result dialog continues to the notices.
            mode_.@set(State.Info);
        }

        /// <summary>
        /// アルミティ交換ポイントダイアログ初期化
        /// </summary>
        private void ConvDialog_Init()
        {
            endDialog();
            if (null != dialog_)
            {
                dialog_.destroy();
            }
            // Shows the conversion result; its callback moves on to Info.
            dialog_ = MU3Context.Instance.createDialog(Common.CommonStatic.CanvasLayer.Dialog);
            dialog_.initializeConvertSelectPoiuntDialog(onClickConvertSelectPoint);
        }

        /// <summary>
        /// Scans from currentInfo_ for the next gacha whose notice window contains localNow_ and
        /// which started after EventWatchedDate, and hands it to InfoProc. When none remain, it
        /// saves the new watched date, plays a sound and moves to Tips.
        /// </summary>
        private void Info_Init() //ここでイベント開催に向けた表示を行う
        {
            MU3User mu3User = MU3Context.Instance.User;
            IList<MU3Gacha> gachaList = Common.ContextBase<Common.CommonContext>.Instance.MU3GachaContext.GachaList;
            System.DateTime watched = mu3User.Data.EventWatchedDate;
            //今日の初閲覧か？
            while (currentInfo_ < gachaList.Count)
            {
                //開始・終了日時
                System.DateTime startDate = gachaList[currentInfo_].NoticeStartDate;
                System.DateTime endDate = gachaList[currentInfo_].NoticeEndDate;

                // Example: watched is day 1, the notice runs from day 3 to day 10, and now is day
                // 5, so it is shown; after this visit watched becomes day 3 and the notice is not
                // shown again.
                if (startDate <= localNow_ &&
                    localNow_ <= endDate &&
                    watched < startDate)
                {
                    currentInfoSub_ = 0;
                    mode_.@set(State.InfoProc);
                    return;
                }
                currentInfo_++;
            }

            //全ガチャを対象に今日閲覧したかを判断する。
            //全てのイベント情報の掲載期間を対象に表示するかどうかを判断する。
            for (int i = 0; i < gachaList.Count; i++)
            {
                // Advance watched to the latest start date among the notices running now, so every
                // notice shown this visit counts as seen.
                System.DateTime startDate = gachaList[i].NoticeStartDate;
                System.DateTime endDate = gachaList[i].NoticeEndDate;

                if (startDate <= localNow_ && localNow_ <= endDate &&
                    watched < startDate)
                {
                    watched = startDate;
                }
            }
            mu3User.Data.EventWatchedDate = watched;

            //以下表示することがない
            Common.ContextBase<Common.CommonContext>.Instance.SoundManager.play(
                Common.Sound.SoundManager.Project.MU3,
                294,
                1.0f,
                false,
                Common.Sound.Priority.SE
            );

            mode_.@set(State.Tips);
        }

        /// <summary>
        /// 情報表示処理が終わったときに飛んでくる。
        /// まだ情報表示処理が残っていたら再度情報を表示する
        /// </summary>
        private void onFinishInformation()
        {
            // Called by the information dialog when it finishes, so the next image of the same
            // gacha is tried directly, without a state change.
            currentInfoSub_++;
            InfoProc_Init();
        }

        /// <summary>
        /// 情報表示を行う
        /// </summary>
        private void InfoProc_Init()
        {
            IList<MU3Gacha> gachaList = Common.ContextBase<Common.CommonContext>.Instance.MU3GachaContext.GachaList;
            // Restart the auto-close timer for each new image.
            time_ = 0;
            while (currentInfoSub_ < MaxInformationSub)
            {
                // A null sprite means no image exists for that number, so it is skipped. Example:
                // if only image 2 exists, sub 0 fails, sub 1 is shown, and after it the loop
                // reaches 2 and exits.
                Sprite sp = MU3ResourceManager.loadInformationTexture(gachaList[currentInfo_].ID, currentInfoSub_ + 1);
                if (null != sp)
                {
                    Canvas canvas = Common.ContextBase<Common.CommonContext>.Instance.ContextUI.getCanvas(Common.CommonStatic.CanvasLayer.Dialog, true);
                    Common.CommonInformationDialog informationDialog = Common.Utility.Instantiate(prefabInfoDialog_, canvas.transform, null).GetComponent<Common.CommonInformationDialog>();
                    informationDialog.initialize(sp, onFinishInformation);
                    return;
                }
                else
                {
                    currentInfoSub_++;
                }
            }

            // This gacha is done, so the Info scan resumes at the next one.
            currentInfo_++;
            mode_.@set(State.Info);
        }

        /// <summary>
        /// 情報表示を時間経過で削除する
        /// </summary>
        private void InfoProc_Proc()
        {
            time_ += Time.deltaTime;
            // Past WaitInfoTime, any information dialog on the dialog canvas is destroyed each
            // frame; time_ returns to 0 only when InfoProc_Init runs again.
            if (WaitInfoTime <= time_)
            {
                Canvas canvas = Common.ContextBase<Common.CommonContext>.Instance.ContextUI.getCanvas(Common.CommonStatic.CanvasLayer.Dialog, true);
                var informationDialog = canvas.transform.GetComponentInChildren<Common.CommonInformationDialog>();
                if (null != informationDialog)
                {
                    informationDialog.destroy();
                }
            }
        }

        /// <summary>
        /// ユーザー注意書き表示の後処理
        /// </summary>
        private void onClickTips()
        {
            // Users who are not supplying see the comic next; supply users go straight to the
            // supply flow.
            if (!MU3Context.Instance.IsSupply)
            {
                //ゲームスタートの時は写真端末漫画表示に移行する
                mode_.@set(State.Comic);
            }
            else
            {
                mode_.@set(State.Supply);
            }
        }

        /// <summary>
        /// ユーザー注意書きを表示
        /// </summary>
        private void Tips_Init()
        {
            // time_ starts as the tips budget plus the comic budget and Tips_Proc counts it down,
            // so Comic_Init can give the comic whatever is left. Example: 10 + 20 with 4 s spent
            // on the tips leaves 26.
            time_ = DB.TimerIDEnum.getValue(DB.TimerID.Tips) + DB.TimerIDEnum.getValue(DB.TimerID.Comic); //注意書き待ち時間 + 漫画待ち時間

            MU3Context mu3Context = MU3Context.Instance;
            // The tips are shown only when PrintTipsRequired is set and they have not been
            // displayed yet.
            if (!mu3Context.PrintTipsRequired || mu3Context.PrintTipsDisplayed)
            {
                //ゲームスタートの時はゲーム開始漫画表示に移行する
                mode_.@set(State.Comic);
                return;
            }

            mu3Context.PrintTipsDisplayed = true;

            var tips = Common.Utility.Instantiate<MU3UITipsDialog>(
                prefabTips_,
                Common.ContextBase<Common.CommonContext>.Instance.ContextUI.getCanvas(Common.CommonStatic.CanvasLayer.Dialog, true).transform,
                null
            );

            bool supply = mu3Context.IsSupply;
            tips.create(onClickTips, supply);

            // In supply mode the tips close by themselves once some cards have been rolled and the
            // print queue reports every print finished.
            if (supply)
            {
                mu3Context.PrintQueue.addOnStateChanged(
                    () =>
                    {
                        bool forceLogOut = 0 < mu3Context.NumRollCard && mu3Context.PrintQueue.IsPrintAllEnd;
                        if (forceLogOut)
                        {
                            //補充の印刷が終わったら注意書きを閉じる
                            tips.forceEnd();
                        }
                    }
                );
            }
        }

        /// <summary>
        /// ユーザー注意書き表示。時間経過で非表示
        /// </summary>
        private void Tips_Proc()
        {
            // Counts down the tips and comic budget set in Tips_Init.
            time_ -= Time.deltaTime;
        }

        /// <summary>
        /// 漫画の後処理
        /// </summary>
        private void onClickComic()
        {
            //漫画表示の終了時に後処理
            mode_.@set(State.Supply);
        }

        /// <summary>
        /// 漫画表示
        /// </summary>
        private void Comic_Init()
        {
            MU3Context mu3Context = MU3Context.Instance;
            // ComicRequired is cleared before the comic is built, so it is shown once.
            if (!mu3Context.ComicRequired) //漫画表示が必要か？
            {
                mode_.@set(State.Supply);
                return;
            }

            mu3Context.ComicRequired = false; //写真端末漫画表示終了

            MU3ComicVolume mu3Volume = Common.ContextBase<Common.CommonContext>.Instance.MU3GachaContext.getVolume();
            // Without a comic volume there is nothing to show, so the flow goes on to Supply.
            if (mu3Volume == null)
            {
                mode_.@set(State.Supply);
                return;
            }

            var comic = Common.Utility.Instantiate<MU3UIComicDialog>(
                prefabComicDialog_,
                Common.ContextBase<Common.CommonContext>.Instance.ContextUI.getCanvas(Common.CommonStatic.CanvasLayer.Dialog, true).transform,
                null
            );

            float comicTime = DB.TimerIDEnum.getValue(DB.TimerID.Comic);
            // The comic lasts at least the Comic timer, and longer if tips time was left unused;
            // for example, time_ = 26 and comic = 20 give 26.
            float time = Mathf.Max(time_, comicTime); //カード発券の終わるまでの最小時間を加味しする
            comic.create(mu3Volume, time, onClickComic);
            time_ = 0f;
        }

        /// <summary>
        /// 補充の是非
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="selected"></param>
        private void onClickSupplyConfirm(MU3Dialog dialog, int selected)
        {
            MU3Context mu3Context = MU3Context.Instance;
            MU3UIHeader header = mu3Context.UIHeader;
            // Yes restarts the header timer on the Supply length with no timeout callback, then
            // shows the supply information dialog.
            if (selected == 0)
            {
                //0は「はい」
                //補充中に切り替わる時間＋案内表示時間
                header.Timer.start(DB.TimerIDEnum.getValue(DB.TimerID.Supply), null, false, false, false);

                dialog_ = MU3Context.Instance.createDialog(Common.CommonStatic.CanvasLayer.Dialog);
                dialog_.initializeSupplyInfoDialog(onClickSupplyInfo);
            }
            else
            {
                // Declining turns supply off, restores the home countdown from the saved count and
                // enters the menu pages.
                MU3Context.Instance.IsSupply = false;
                header.Timer.start(DB.TimerIDEnum.getValue(DB.TimerID.Home), mu3Context.CountHomeStartTimer, onTimeOutHome, true, true, false);
                toProc();
            }
        }

        /// <summary>
        /// 補充の注意書きの確認後
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="selected"></param>
        private void onClickSupplyInfo(MU3Dialog dialog, int selected)
        {
            // Enters Proc but leaves the header and top page disabled, handing control to the
            // gacha page's supply mode.
            toProc();
            topMenuHeader_.Enable = false;
            topMenuTop_.Enable = false;
            topMenuGacha_.SupplyGacha();
        }

        /// <summary>
        /// 補充の注意書きの確認後
        /// </summary>
        /// <param name="dialog"></param>
        /// <param name="selected"></param>
        private void onClickSupplyEnd(MU3Dialog dialog, int selected)
        {
            // Clears every dialog and the menus, then ends the game as if "end game" had been
            // chosen.
            topMenuTop_.endDialog(); //ユーザー情報ダイアログ消す
            endDialog(); //補充の注意書き消す
            topMenuHeader_.Enable = false; //アルミティ棒グラフなどを消す
            topMenuTop_.Enable = true;
            topMenuGacha_.Enable = false;

            // dialog_ is already null here; onClickEndGameDialog does not use its dialog argument.
            onClickEndGameDialog(dialog_, 0);
        }

        /// <summary>
        /// 補充中の状態の処理
        /// </summary>
        private void Supply_Init()
        {
            MU3Context mu3Context = MU3Context.Instance;

            // Users who are not supplying go directly to the menu pages.
            bool isSupply = mu3Context.IsSupply;
            if (!isSupply)
            {
                toProc();
                return;
            }

            MU3UIHeader header = mu3Context.UIHeader;

            time_ = DB.TimerIDEnum.getValue(DB.TimerID.Supply);
            topMenuTop_.Enable = false;
            topMenuHeader_.Enable = false;
            topMenuGacha_.Enable = false;

            // The header countdown resumes in every supply case.
            header.Timer.Pause = false;

            // There are three cases. If cards were rolled and all of them printed, the end dialog
            // runs on the GameEnd timer. If none were rolled, the confirmation runs under the home
            // timeout. If cards were rolled but are still printing, no dialog opens.
            if (0 < mu3Context.NumRollCard && mu3Context.PrintQueue.IsPrintAllEnd) //補充中で、印刷終了している
            {
                topMenuTop_.endDialog(); //ユーザー情報ダイアログ消す

                endDialog();
                header.Timer.start(DB.TimerIDEnum.getValue(DB.TimerID.GameEnd), null, false, false, false);
                footer_.end();
                dialog_ = MU3Context.Instance.createDialog(Common.CommonStatic.CanvasLayer.Dialog);
                dialog_.initializeSupplyEndDialog(onClickSupplyEnd);
            }
            else if (mu3Context.NumRollCard <= 0) //未補充中なら
            {
                header.Timer.start(DB.TimerIDEnum.getValue(DB.TimerID.Supply), onTimeOutHome, false, false, false);

                dialog_ = MU3Context.Instance.createDialog(Common.CommonStatic.CanvasLayer.Dialog);
                dialog_.initializeSupplyConfirmDialog(onClickSupplyConfirm);
            }
        }

        /// <summary>
        /// 補充中のユーザー操作しゃ無い時間のカウントのみ
        /// </summary>
        private void Supply_Proc()
        {
            // Counts down the Supply time set in Supply_Init.
            time_ -= Time.deltaTime;
        }

        /// <summary>
        /// トップ画面に行く前処理
        /// </summary>
        private void toProc()
        {
            // Wires the header's game-end button, the print queue listeners and the page end
            // callbacks before entering Proc; destroy later detaches the header and queue parts.
            Common.ContextBase<Common.CommonContext>.Instance.ContextUI.Loading = false;

            MU3UIHeader header = MU3Context.Instance.UIHeader;
            header.OnGameEnd = onClickGameEnd;
            header.DispGameOver = true;
            header.Timer.Pause = false;

            MU3PrintQueue queue = header.PrintQueue;
            queue.addOnStateChanged(onPrintStateChanged);
            queue.addOnNetworkError(onNetworkError);

            topMenuHeader_.Enable = true;
            topMenuTop_.Enable = true;
            topMenuTop_.onEnd_ = onEndTop;
            topMenuGacha_.onEnd_ = onEndGacha;

            //トップ画面に行く
            mode_.@set(State.Proc);
        }

        /// <summary>
        /// ガチャページに行く
        /// </summary>
        private void ToGacha_Init()
        {
            // ToGacha_Proc waits for the header to report IsRight before placing the pages.
            topMenuHeader_.State = MU3_Topmenu_Header.State_Gacha;
            //ガチャページへ
            topMenuTop_.Visible = false;
            topMenuTop_.Enable = false;

            Common.CommonContext context = Common.ContextBase<Common.CommonContext>.Instance;
            context.SoundManager.play(Common.Sound.SoundManager.Project.MU3, 296, 1.0f, false, Common.Sound.Priority.SE);
        }

        /// <summary>
        /// ページが動いて終わるまで移動中
        /// </summary>
        private void ToGacha_Proc()
        {
            if (topMenuHeader_.IsRight)
            {
                topMenuGacha_.Visible = true;
                topMenuGacha_.Enable = true;

                Vector3 pos = topMenuTop_.transform.localPosition;
                // The top page moves out to the left and the gacha page takes the center.
                pos.x = PagePositionLeft;
                topMenuTop_.transform.localPosition = pos;

                pos = topMenuGacha_.transform.localPosition;
                pos.x = 0;
                topMenuGacha_.transform.localPosition = pos;

                // The header's return button now leads back to the top page.
                topMenuHeader_.OnClickReturn = onClickReturnToTop;
                mode_.@set(State.Proc);
            }
        }

        /// <summary>
        /// トップ画面に行く
        /// </summary>
        private void ToTop_Init()
        {
            topMenuHeader_.State = MU3_Topmenu_Header.State_Top;
            //トップページへ
            topMenuGacha_.Visible = false;
            topMenuGacha_.Enable = false;
            // The return button is cleared while the top page is shown.
            topMenuHeader_.OnClickReturn = null;
        }

        /// <summary>
        /// ページが動いて終わるまで移動中
        /// </summary>
        private void ToTop_Proc()
        {
            // Once the header reports IsLeft, the top page returns to the center and the gacha
            // page to the right.
            if (topMenuHeader_.IsLeft)
            {
                topMenuTop_.Visible = true;
                topMenuTop_.Enable = true;

                Vector3 pos = topMenuTop_.transform.localPosition;
                pos.x = 0;
                topMenuTop_.transform.localPosition = pos;

                pos = topMenuGacha_.transform.localPosition;
                pos.x = 1100f;
                topMenuGacha_.transform.localPosition = pos;
                mode_.@set(State.Proc);
            }
        }

        /// <summary>
        /// 次のシーンに移行中
        /// </summary>
        private void End_Init()
        {
            Common.CommonContext context = Common.ContextBase<Common.CommonContext>.Instance;
            // The header plays its end animation only when the next scene is the card list;
            // otherwise it ends at once.
            topMenuHeader_.State = context.CurrentScene == Common.Scenes.Scene.MU3CardList
                ? MU3_Topmenu_Header.State_End
                : MU3_Topmenu_Header.State_EndImmediate;
            topMenuTop_.end();
            topMenuGacha_.end();
            animBackground_.SetTrigger(MU3Static.AnimID_Out);
            time_ = 0f;
        }

        /// <summary>
        /// 最後に待ち時間を待つ
        /// </summary>
        private void End_Proc()
        {
            time_ += Time.deltaTime;
            // Once TimeEnd has passed, this scene is unloaded.
            if (TimeEnd <= time_)
            {
                Common.ContextBase<Common.CommonContext>.Instance.unloadScene(Common.Scenes.Scene.MU3Home);
            }
        }

        /// <summary>
        /// 次のシーンに移行中
        /// </summary>
        private void GameEnd_Init()
        {
            // Same as End_Init, but the header always uses State_End.
            topMenuHeader_.State = MU3_Topmenu_Header.State_End;
            topMenuTop_.end();
            topMenuGacha_.end();
            animBackground_.SetTrigger(MU3Static.AnimID_Out);
            time_ = 0f;
        }

        /// <summary>
        /// 最後に待ち時間を待つ
        /// </summary>
        private void GameEnd_Proc()
        {
            time_ += Time.deltaTime;
            if (TimeEnd <= time_)
            {
                Common.ContextBase<Common.CommonContext>.Instance.unloadScene(Common.Scenes.Scene.MU3Home);
            }
        }

        private void onClickReturnToTop()
        {
            mode_.@set(State.ToTop);
        }

        /// <summary>
        /// Detaches this scene from the shared header and print queue; every exit path calls it
        /// before loadScene.
        /// </summary>
        private void destroy()
        {
            MU3Context context = MU3Context.Instance;

            MU3UIHeader header = context.UIHeader;
            header.OnGameEnd = null;
            header.EnableGameOver = false;
            header.Timer.Pause = true;
            header.Timer.OnTimeOut = null;

            MU3PrintQueue queue = context.PrintQueue;
            queue.removeOnStateChanged(onPrintStateChanged);
            queue.removeOnNetworkError(onNetworkError);
        }

        private void onEndTop(MU3_Topmenu_Top.Result result)
        {
            // Page results are ignored while a dialog is open.
            if (null != dialog_) { return; }

            Common.CommonContext context = Common.ContextBase<Common.CommonContext>.Instance;
            MU3Context mu3Context = MU3Context.Instance;

            //カードリストへすぐ移る場合はボタンを無効にする。
            topMenuTop_.Enable = false;
            // PrintCard starts play and loads the card list; any other result slides to the gacha
            // page.
            switch (result)
            {
                case MU3_Topmenu_Top.Result.PrintCard:
                    {
                        //カードリストの次シーン
                        mu3Context.startPlay();
                        destroy();
                        footer_.end();
                        context.loadScene(Common.Scenes.Scene.MU3CardList, UnityEngine.SceneManagement.LoadSceneMode.Additive, onLoadNext);
                    }
                    break;
                default:
                    mode_.@set(State.ToGacha);
                    break;
            }
        }

        private void onEndGacha(MU3_Topmenu_Gacha.Result result)
        {
            if (null != dialog_) { return; }
            topMenuGacha_.Enable = false;

            MU3Context mu3Context = MU3Context.Instance;
            MU3UIHeader header = mu3Context.UIHeader;

            switch (result)
            {
                case MU3_Topmenu_Gacha.Result.End:
                    {
                        //排出後の補充の次シーン
                        mu3Context.startPlay();
                        destroy();
                        Common.ContextBase<Common.CommonContext>.Instance.loadScene(Common.Scenes.Scene.MU3Gacha, UnityEngine.SceneManagement.LoadSceneMode.Additive, onLoadNext);
                    }
                    break;
                case MU3_Topmenu_Gacha.Result.Send:
                    {
                        //補充の案内（途中）
                        mu3Context.CountHomeStartTimer = Mathf.CeilToInt(header.Timer.Counter);
                        mode_.@set(State.Send);
                    }
                    break;
                case MU3_Topmenu_Gacha.Result.GameEnd:
                    {
                        //写真端末でゲームが終わった場合のボタンの後処理
                        destroy();

                        topMenuTop_.Enable = false;
                        topMenuGacha_.Enable = false;
                        footer_.end();

                        Common.ContextBase<Common.CommonContext>.Instance.loadScene(Common.Scenes.Scene.MU3End, UnityEngine.SceneManagement.LoadSceneMode.Additive, onLoadGameEnd);
                    }
                    break;
                default:
                    {
                        //補充の注意書き閉じるボタンを押された
                        mode_.@set(State.ToTop);
                    }
                    break;
            }
        }

        /// <summary>
        /// A state of 0 sets Load, 2 sets End, and any other value is ignored.
        /// </summary>
        private void onLoadNext(int state, Common.Intent intent, AsyncOperation asyncOp)
        {
            switch (state)
            {
                case 0:
                    {
                        mode_.@set(State.Load);
                    }
                    break;
                case 2:
                    {
                        mode_.@set(State.End);
                    }
                    break;
            }
        }

        /// <summary>
        /// Same as onLoadNext, but 2 leads to GameEnd.
        /// </summary>
        private void onLoadGameEnd(int state, Common.Intent intent, AsyncOperation asyncOp)
        {
            switch (state)
            {
                case 0:
                    {
                        mode_.@set(State.Load);
                    }
                    break;
                case 2:
                    {
                        mode_.@set(State.GameEnd);
                    }
                    break;
            }
        }

        private void onClickGameEnd()
        {
            // Clears the dialogs and the menus, then asks for confirmation with two choices
            // handled by onClickEndGameDialog.
            topMenuTop_.endDialog(); //ユーザー情報ダイアログ消す
            endDialog(); //補充の注意書き消す
            topMenuHeader_.Enable = false;
            topMenuTop_.Enable = false;
            topMenuGacha_.Enable = false;

            dialog_ = MU3Context.Instance.createDialog(Common.CommonStatic.CanvasLayer.Dialog); //ゲーム終了確認ダイアログ表示
            dialog_.initialize(DB.TextID.EndGame, 2, onClickEndGameDialog, 0f, 3, null);
        }

        /// <summary>
        /// 自動タイムアウト時のコールバック
        /// </summary>
        /// <param name="timer"></param>
        private void onTimeOutHome(Common.CommonTimer timer)
        {
            // On timeout, any open dialog gets a cancel click, the tips dialog is removed, the
            // timer restarts on the GameEnd length, and a one-button end dialog takes over.
            topMenuTop_.endDialog(); //ユーザー情報ダイアログ消す
            if (null != dialog_)
            {
                dialog_.playCancelClick();
            }

            //タイムアウトしたら注意情報をクリアする。
            Canvas canvas = Common.ContextBase<Common.CommonContext>.Instance.ContextUI.getCanvas(Common.CommonStatic.CanvasLayer.Dialog, true);
            var tips = canvas.transform.GetComponentInChildren<MU3UITipsDialog>();
            if (null != tips)
            {
                Common.Utility.destroyGameObject(ref tips);
            }

            MU3Context mu3Context = MU3Context.Instance;
            mu3Context.UIHeader.playGameEndClick();
            timer.start(DB.TimerIDEnum.getValue(DB.TimerID.GameEnd), null, false, false, false); //ゲーム終了までの待ち時間

            dialog_ = MU3Context.Instance.createDialog(Common.CommonStatic.CanvasLayer.Dialog);
            // If the new dialog reports IsEMoney or is not IsEnd, it is closed and replaced by
            // another fresh one.
            if (dialog_.IsEMoney || !dialog_.IsEnd)
            {
                endDialog();
                dialog_ = MU3Context.Instance.createDialog(Common.CommonStatic.CanvasLayer.Dialog);
            }

            topMenuHeader_.Enable = false;
            topMenuTop_.Enable = false;
            topMenuGacha_.Enable = false;
            // Uses the same callback as the manual end, so its choice 0 leaves the game.
            dialog_.initialize(DB.TextID.EndGameTime, 1, onClickEndGameDialog, DB.TimerIDEnum.getValue(DB.TimerID.GameEnd), 3, null); //ゲームを終了しますダイアログ表示
        }

        private void onClickEndGameDialog(MU3Dialog dialog, int selected)
        {
            // Only 0 and 1 are handled; any other value does nothing.
            switch (selected)
            {
                case 0:
                    {
                        //0は「ゲームを終了する」
                        destroy();
                        footer_.end();
                        Common.ContextBase<Common.CommonContext>.Instance.loadScene(Common.Scenes.Scene.MU3End, UnityEngine.SceneManagement.LoadSceneMode.Additive, onLoadGameEnd);
                    }
                    break;
                case 1:
                    {
                        //1は「ゲームを続ける」
                        topMenuHeader_.Enable = true;
                        // Continuing re-enables whichever page the header currently shows, with
                        // State_Top meaning the top page.
                        if (topMenuHeader_.State == MU3_Topmenu_Header.State_Top)
                        {
                            topMenuTop_.Enable = true;
                        }
                        else
                        {
                            topMenuGacha_.Enable = true;
                        }
                    }
                    break;
            }
        }

        private void onPrintStateChanged()
        {
            //何もしない
        }

        /// <summary>
        /// Closes the owned dialog; it also serves as the callback of the network error dialog.
        /// </summary>
        private void onNetworkError()
        {
            onPrintStateChanged();
            endDialog();
        }
    
        private void onClickNetError(MU3Dialog dialog, int selected)
        {
            onNetworkError();
        }
        
        private void toNetworkError()
        {
            MU3Context context = MU3Context.Instance;
            context.createNetworkErrorDialog(onClickNetError);
            // Park the flow in NetworkError; the error dialog's callback only closes the dialog
            // and does not change state.
            mode_.@set(State.NetworkError);
        }
    }
}
