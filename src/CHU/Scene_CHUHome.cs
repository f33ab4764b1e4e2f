/*
 * Runs the home scene: it wires the cameras, header timer and footer, then moves between the top
 * page and the gacha page, and finally unloads itself. mode_ holds the scene state. A page swap
 * first triggers the header animation, then polls IsRight or IsLeft in the _Proc step, and only
 * then slides the two page transforms by setting their x. Results from the pages and the header
 * arrive as callbacks. Leaving calls destroy() to unhook the header and the print queue, then
 * loads CHUGacha or CHUEnd additively, and the load callback drives the final End or GameEnd state
 * that unloads CHUHome.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using CardMaker.Common;
using CardMaker.Common.Sound;
using CardMaker.CHU.DB;

namespace CardMaker.CHU
{
    public class Scene_CHUHome : MonoBehaviour
    {
        private enum State
        {
            In,
            Proc,
            ToGacha,
            ToTop,
            Load,
            Send,
            End,
            GameEnd,
        }
        private const float TimePageTransition = 1.1f;
        /// <summary>
        /// The x offset that parks the top page off to the left while the gacha page is shown; the
        /// gacha page is parked at +1100 on the other side.
        /// </summary>
        private const float PagePositionLeft = -1100f;
        /// <summary>
        /// Seconds GameEnd_Proc waits before unloading the scene.
        /// </summary>
        private const float TimeEnd = 0.5f;
        private const int MaxInformationSub = 2;

        [SerializeField]
        private Canvas canvas_;
        [SerializeField]
        private Canvas canvasBG_;
        [SerializeField]
        private CHU_Topmenu_Header topMenuHeader_;
        [SerializeField]
        private CHU_Topmenu_Top topMenuTop_;
        [SerializeField]
        private CHU_Topmenu_Gacha topMenuGacha_;

        [SerializeField]
        private Animator animBackground_;

        private Mode<Scene_CHUHome, State> mode_;

        /// <summary>
        /// Holds only the end-game dialog; while it is set, the page results in onEndTop and
        /// onEndGacha are ignored.
        /// </summary>
        private CHUDialog dialog_;
        private CHUUIFooter footer_;
        private float time_;
        private bool isTimeupSePlayed_ = false;

        #region unity function
        private void Start()
        {
            var uiContext = CommonContext.Instance.ContextUI;
            this.canvas_.worldCamera = uiContext.MainCamera;
            this.canvasBG_.worldCamera = uiContext.MainCamera;
            uiContext.Background = ContextUI.BackType.No00;
            
            // コンテキスト
            CHUContext context = CHUContext.Instance;

            // ヘッダ
            CHUUIHeader header = context.UIHeader;
            header.DispGameOver = false;
            header.ShowUserData = true; // ユーザデータ有効
            header.ShowLogo = true; // ロゴ有効
            // When the Home timer expires it calls onTimeOutHome; toProc later sets Pause to false
            // once the intro has finished.
            header.Timer.start(
                TimerIDEnum.getValue(TimerID.Home),
                this.onTimeOutHome,
                true, // 自動ポーズON
                true, // 秒間隔
                false);

            // 1ページ目は非表示
            Vector3 localPos = this.topMenuGacha_.transform.localPosition;
            // Places the gacha page one page width to the right, so only the top page is visible
            // at first.
            localPos.x = 1100f;
            this.topMenuGacha_.transform.localPosition = localPos;

            // フッター
            this.footer_ = context.UIFooter;

            // ヘッダメニュー押下禁止化
            this.topMenuHeader_.Enable = false;

            this.mode_ = new Mode<Scene_CHUHome, State>(this);
        }
        private void Update()
        {
            this.mode_.update();

            CHUContext context = CHUContext.Instance;
            // The timer state is refreshed only while idle in Proc and before a purchase has
            // finished on the gacha page. During page swaps, scene loads and after a purchase it
            // is left alone.
            if (this.mode_.get() == State.Proc && (this.topMenuGacha_ == null || (this.topMenuGacha_ != null && !this.topMenuGacha_.IsPurchaseDone()))) {
                context.updateTimerState();
            }

            // Latches once the header counter falls to -1 or below, so this check passes at most
            // once per scene.
            if (context.UIHeader.Timer.Counter <= -1f && !this.isTimeupSePlayed_) {
                this.isTimeupSePlayed_ = true;
            }
        }
        private void OnDestroy()
        {
            // ガチャ画像破棄
            CHUResourceManager.destroyAllGacha();
        }
        #endregion
        private void endDialog()
        {
            if (null != this.dialog_)
            {
                this.dialog_.end(true);
                this.dialog_ = null;
            }
            // Also closes any dialogs owned by the gacha page, even when this scene has none open.
            this.topMenuGacha_.endAllDialog();
        }

        #region state function
        private void In_Init()
        {
            this.time_ = 0f;
            this.topMenuHeader_.State = CHU_Topmenu_Header.State_Init;
            this.topMenuTop_.In();

            this.animBackground_.SetTrigger(CHUStatic.AnimID_In);

            // フッター
            this.footer_.start();

            CHUUser user = CHUContext.Instance.User;
            var gameGachaAll = CommonContext.Instance.CHUGachaContext.GachaList;
            List<CHUUserGacha> allUserGacha = user.getUserGachaAll();
            // The pop sound plays when any of the user's gachas has an active boost and its ID
            // still exists in the current game gacha list. Boosts for entries missing from that
            // list are ignored.
            bool isGetBoost = allUserGacha.Any(userGacha => userGacha.IsBoostNow && gameGachaAll.Find(gameGacha => gameGacha.ID == userGacha.ID) != null);
            if (isGetBoost) {
                CommonContext.Instance.SoundManager.play(SoundManager.Project.CHU, (int)GachaSound.TicketPop, 1f, false, Priority.SE);
            }

            CommonContext.Instance.SoundManager.play(SoundManager.Project.CHU, (int)TopSound.Jingle, 1f, false, Priority.SE);
        }
        private void In_Proc()
        {
            // Stays in In until the footer finishes its entrance, then toProc does the one-time
            // wiring.
            if (this.footer_.isInEnd())
            {
                this.toProc();
            }
        }

        private void toProc()
        {
            CommonContext.Instance.ContextUI.Loading = false;

            // ヘッダ
            CHUUIHeader header = CHUContext.Instance.UIHeader;
            // The header's end-game button and the print queue events are hooked here, after the
            // intro, and undone in destroy before the scene is left.
            header.OnGameEnd = this.onClickGameEnd;
            header.DispGameOver = true; // ゲームオーバー非表示無効化
            header.Timer.Pause = false;
            // プリント状態更新イベント
            CHUPrintQueue queue = header.PrintQueue;
            queue.addOnStateChanged(this.onPrintStateChanged);
            queue.addOnNetworkError(this.onNetworkError);

            this.topMenuHeader_.Enable = true;

            this.topMenuTop_.In();
            this.topMenuTop_.onEnd_ = this.onEndTop;

            // ガチャ初期化,初期化時に設定
            this.topMenuGacha_.initialize(this.topMenuHeader_);
            this.topMenuGacha_.onEnd_ = this.onEndGacha;

            this.mode_.set(State.Proc);
        }
        private void Proc_Init() { }
        private void Proc_Proc() { }

        private void ToGacha_Init()
        {
            // Moves the header to its right pose and slides the top page out. The gacha page is
            // shown only in ToGacha_Proc, once the header reports IsRight.
            this.topMenuHeader_.State = CHU_Topmenu_Header.State_Gacha;
            this.topMenuTop_.Out();

            CommonContext context = CommonContext.Instance;
            context.SoundManager.play(SoundManager.Project.CHU, (int)ButtonSound.Gacha, 1f, false, Priority.SE);
        }
        private void ToGacha_Proc()
        {
            if (this.topMenuHeader_.IsRight)
            {
                this.topMenuGacha_.In();

                // The swap is instant: both pages jump to their x positions in a single frame
                // after the header animation ends. Then the return button is pointed at
                // onClickReturnToTop.
                Vector3 localPos = this.topMenuTop_.transform.localPosition;
                localPos.x = PagePositionLeft;
                this.topMenuTop_.transform.localPosition = localPos;

                localPos = this.topMenuGacha_.transform.localPosition;
                localPos.x = 0f;
                this.topMenuGacha_.transform.localPosition = localPos;

                this.topMenuHeader_.OnClickReturn = this.onClickReturnToTop;
                this.mode_.set(State.Proc);
            }
        }
        private void ToTop_Init()
        {
            this.topMenuHeader_.State = CHU_Topmenu_Header.State_Top;
            this.topMenuGacha_.Out();
            
            // Clearing the return callback also disables the header's return button.
            this.topMenuHeader_.OnClickReturn = null;
        }
        private void ToTop_Proc()
        {
            if (this.topMenuHeader_.IsLeft)
            {
                this.topMenuTop_.In();

                // Mirror of ToGacha_Proc: the top page goes back to 0 and the gacha page is parked
                // again at +1100.
                Vector3 localPos = this.topMenuTop_.transform.localPosition;
                localPos.x = 0f;
                this.topMenuTop_.transform.localPosition = localPos;

                localPos = this.topMenuGacha_.transform.localPosition;
                localPos.x = 1100f;
                this.topMenuGacha_.transform.localPosition = localPos;

                this.mode_.set(State.Proc);
            }
        }
        private void End_Init()
        {
            this.topMenuHeader_.State = CHU_Topmenu_Header.State_End;
            this.topMenuTop_.Out();
            this.topMenuGacha_.Out();

            this.animBackground_.SetTrigger(CHUStatic.AnimID_Out);

            this.time_ = 0f;
        }
        private void End_Proc()
        {
            // Unloads on the first Proc frame, without waiting TimeEnd as GameEnd_Proc does.
            CommonContext.Instance.unloadScene(Scenes.Scene.CHUHome);
        }
        private void GameEnd_Init()
        {
            this.topMenuHeader_.State = CHU_Topmenu_Header.State_End;
            this.topMenuTop_.Out();
            this.topMenuGacha_.Out();

            this.time_ = 0f;
        }
        private void GameEnd_Proc()
        {
            // Adds up frame time starting from the 0 set in GameEnd_Init. At 60 frames per second,
            // TimeEnd of 0.5 is reached after about 30 frames.
            this.time_ += Time.deltaTime;
            if (TimeEnd <= this.time_)
            {
                CommonContext.Instance.unloadScene(Scenes.Scene.CHUHome);
            }
        }
        #endregion
        private void onClickReturnToTop()
        {
            this.mode_.set(State.ToTop);
        }
        /// <summary>
        /// Undoes what Start and toProc hooked: the end-game handler, the timer's pause state and
        /// time-out callback, and the print queue listeners. It is called before each scene load
        /// that leaves home.
        /// </summary>
        private void destroy()
        {
            // ヘッダ
            CHUContext context = CHUContext.Instance;
            CHUUIHeader header = context.UIHeader;
            header.OnGameEnd = null;
            header.EnableGameOver = false;
            header.Timer.Pause = true;
            header.Timer.OnTimeOut = null;
            CHUPrintQueue queue = context.PrintQueue;
            queue.removeOnStateChanged(this.onPrintStateChanged);
            queue.removeOnNetworkError(this.onNetworkError);
        }

        #region on function
        private void onEndTop(CHU_Topmenu_Top.Result result)
        {
            // Ignored while the end-game dialog is open, so a page result cannot act underneath
            // it.
            if (null != this.dialog_)
            {
                return;
            }

            CommonContext context = CommonContext.Instance;
            switch (result)
            {
                case CHU_Topmenu_Top.Result.ToGacha:
                    // Locks the top page first, so no second press can arrive during the slide.
                    this.topMenuTop_.setAllButtonEnable(false);
                    this.mode_.set(State.ToGacha);
                    break;
            }
        }

        private void onEndGacha(CHU_Topmenu_Gacha.Result result)
        {
            if (null != this.dialog_)
            {
                return;
            }

            // The gacha UI is locked before the result is handled; any result not listed returns
            // to the top page through ToTop.
            this.topMenuGacha_.enableUI(false);

            CHUContext context = CHUContext.Instance;
            CHUUIHeader header = context.UIHeader;
            switch (result)
            {
                case CHU_Topmenu_Gacha.Result.ToGachaPerform:
                    // Leaving for the gacha performance means starting play, unhooking through
                    // destroy, then loading CHUGacha additively; onLoadNext then moves this scene
                    // to Load and later to End.
                    context.startPlay();
                    this.destroy();
                    CommonContext.Instance.loadScene(Scenes.Scene.CHUGacha, LoadSceneMode.Additive, this.onLoadNext);
                    break;
                case CHU_Topmenu_Gacha.Result.Send:
                    // Send only locks the header and switches state; the scene stays loaded.
                    this.topMenuHeader_.Enable = false;
                    this.mode_.set(State.Send);
                    break;
                case CHU_Topmenu_Gacha.Result.SendError:
                    this.destroy();
                    this.topMenuTop_.setAllButtonEnable(false);
                    this.topMenuGacha_.enableUI(false);
                    this.footer_.end();
                    CommonContext.Instance.loadScene(Scenes.Scene.CHUEnd, LoadSceneMode.Additive, this.onLoadGameEnd);
                    break;
                default:
                    this.mode_.set(State.ToTop);
                    break;
            }
        }
        private void onLoadNext(int state, Intent intent, AsyncOperation async)
        {
            // A value of 0 switches to Load and 2 switches to End, which unloads this scene; any
            // other value leaves the mode unchanged.
            switch (state)
            {
                case 0:
                    this.mode_.set(State.Load);
                    break;
                case 2:
                    this.mode_.set(State.End);
                    break;
            }
        }
        private void onLoadGameEnd(int state, Intent intent, AsyncOperation async)
        {
            // Same as onLoadNext, except that 2 leads to GameEnd, which waits TimeEnd before
            // unloading.
            switch (state)
            {
                case 0:
                    this.mode_.set(State.Load);
                    break;
                case 2:
                    this.mode_.set(State.GameEnd);
                    break;
            }
        }

        private void onClickGameEnd()
        {
            // Closes every open dialog and locks all buttons before the end-game dialog is
            // created, so no page can act underneath it.
            this.topMenuTop_.endDialog();

            this.endDialog();

            this.topMenuHeader_.Enable = false;
            this.topMenuTop_.setAllButtonEnable(false);
            this.topMenuGacha_.setAllButtonEnable(false);

            this.dialog_ = CHUContext.createCHUDialog(CommonStatic.CanvasLayer.Dialog);
            this.dialog_.initialize(
                TextID.EndGame,
                2,
                this.onClickEndGameDialog,
                -1f);
        }
        private void onTimeOutHome(CommonTimer timer)
        {
            this.topMenuTop_.endDialog();
            if (null != this.dialog_)
            {
                this.dialog_.playCancelClick();
            }
            CHUContext.Instance.UIHeader.playGameEndClick();
            // The same timer is restarted with the GameEnd ID and no callback; that ID's value is
            // also passed to the dialog below.
            timer.start(
                TimerIDEnum.getValue(TimerID.GameEnd),
                null,
                false,
                false,
                false);

            // This replaces any earlier dialog_ reference; that earlier dialog was only told to
            // play its cancel click above.
            this.dialog_ = CHUContext.createCHUDialog(CommonStatic.CanvasLayer.Dialog);

            // If the new dialog reports IsEMoney or not IsEnd, endDialog closes it along with the
            // gacha page's dialogs, and a second dialog is created in its place.
            if (dialog_.IsEMoney || !dialog_.IsEnd) {
                endDialog();

                dialog_ = CHUContext.createCHUDialog(CommonStatic.CanvasLayer.Dialog);
            }

            this.topMenuHeader_.Enable = false;
            this.topMenuTop_.setAllButtonEnable(false);
            this.topMenuGacha_.enableUI(false);
            this.dialog_.initialize(
                TextID.EndGameTime,
                1,
                this.onClickEndGameDialog,
                TimerIDEnum.getValue(TimerID.GameEnd),
                3);
        }
        private void onClickEndGameDialog(CHUDialog dialog, int selected)
        {
            switch (selected)
            {
                case 0:
                    this.destroy();
                    this.footer_.end();
                    CommonContext.Instance.loadScene(Scenes.Scene.CHUEnd, LoadSceneMode.Additive, this.onLoadGameEnd);
                    break;
                case 1:
                    this.topMenuHeader_.Enable = true;
                    // Cancel re-enables the page the header is on: State_Top means the top page,
                    // and any other header state means the gacha page.
                    if (this.topMenuHeader_.State == CHU_Topmenu_Header.State_Top)
                    {
                        this.topMenuTop_.setAllButtonEnable(true);
                    }
                    else {
                        this.topMenuGacha_.setAllButtonEnable(true);
                    }
                    break;
            }
        }

        private void onPrintStateChanged()
        {
        }
        /// <summary>
        /// A network error closes every dialog held by this scene and by the gacha page.
        /// </summary>
        private void onNetworkError()
        {
            this.onPrintStateChanged();
            this.endDialog();
        }
        #endregion
    }
}
