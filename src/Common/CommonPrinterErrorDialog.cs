/*
 * Runs a printer error dialog as a state machine in mode_, driven by the Test and Service buttons
 * read through the arcade manager. initialize turns the incoming result code into errors_. From
 * Select the operator either enters the Restore loop, which shows help text and queries the
 * printer's error status, or opens the TestMode menu. Once no error remains, WaitStatus polls the
 * printer status until it reads 0. End then plays the out animation, reports Success through
 * onFinish_ and destroys the dialog, while choosing test mode reports TestMode instead. The query
 * objects, future_, time_ and stringBuilder_ are shared across all states.
 */
namespace CardMaker.Common
{
    using CardMaker.Common.DB;
    using Future;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;
    using Arcade = CardMaker.Common.AM;

    public class CommonPrinterErrorDialog : MonoBehaviour
    {
        #region SerializedMembarValues

        [SerializeField] private Animator animator_;
        [SerializeField] private MU3Text textTitle_;
        [SerializeField] private MU3Text textUpper_;
        [SerializeField] private MU3Text textCenter_;
        [SerializeField] private MU3Text textBottom_;

        #endregion SerializedMembarValues

        public enum Result
        {
            Success = 0,
            TestMode,
        }

        public enum State
        {
            Select = 0,
            Restore,
            RestoreGetError,
            TestMode,
            ToTestMode,

            WaitStatus,
            WaitStatusQuery,

            End,
        }

        /// <summary>
        /// One displayable error: main_ and sub_ are the codes shown, message_ goes in the upper
        /// text and help_ in the restore instructions, and all four are filled by
        /// PrintLib.convertToGameError.
        /// </summary>
        public struct Error
        {
            public int main_;
            public int sub_;
            public string message_;
            public string help_;
        }

        /// <summary>
        /// Upper bound on the entries taken from one error status query; createError stops adding
        /// once it is reached.
        /// </summary>
        public const int MaxErrors = 6;

        /// <summary>
        /// A run of full-width spaces that indents each menu row in the center text.
        /// </summary>
        private const string LeftSpace = "　　　　　　　　　　　　";

        private const string TitleError = "プリンターエラー";
        private const string TitleRestore = "復旧確認中";

        /// <summary>
        /// Seconds waited before each printer query in Restore and WaitStatusQuery.
        /// </summary>
        private const float QueryWaitTime = 0.5f;

        private const int UnknownErrorID = 2504;
        private const int EmptyHoloErrorID = 2308;

        private PrintLib printLib_;

        /// <summary>
        /// Handle for the latest addRequest; once IsReady is true, results are read from the query
        /// object that was passed in.
        /// </summary>
        private Future<PrintLib.IQuery> future_;

        /// <summary>
        /// Reused for every status request; initialize seeds result_ with the caller's code, and
        /// WaitStatus_Proc reads result_ after each request completes.
        /// </summary>
        private PrintLib.QueryStatus queryStatus_ = new PrintLib.QueryStatus();
        private PrintLib.QueryGetErrorStatus queryGetErrorStatus_ = new PrintLib.QueryGetErrorStatus();

        private Action<Result> onFinish_;

        private Mode<CommonPrinterErrorDialog, State> mode_;

        /// <summary>
        /// Set when any code equals EmptyHoloErrorID, even one that converts to nothing
        /// displayable; End_Init consumes it.
        /// </summary>
        private bool emptyHoloErrored_;

        /// <summary>
        /// 0 or 1, the highlighted row in both the Select and TestMode menus.
        /// </summary>
        private int selected_ = 0;

        /// <summary>
        /// Seconds accumulated in the current state; Restore, WaitStatusQuery and End each reset it
        /// on entry.
        /// </summary>
        private float time_;

        /// <summary>
        /// Shared by every text builder below; each one clears it first, so one text must be copied
        /// out before another builder runs.
        /// </summary>
        private StringBuilder stringBuilder_ = new StringBuilder();

        private List<Error> errors_ = new List<Error>(MaxErrors);

        /// <summary>
        /// CheckCard set here stays set for every later error status query sent from Restore; the
        /// initial code is shown at once.
        /// </summary>
        public void initialize(ushort result, bool isIncorrectMaterial, Action<Result> onFinish)
        {
            queryGetErrorStatus_.CheckCard = isIncorrectMaterial;
            onFinish_ = onFinish;
            queryStatus_.result_ = result;
            createError(queryStatus_);
            updaterError();
        }

        private void updaterError()
        {
            stringBuilder_.Length = 0;
            // An empty list blanks the upper text, so no stale error from an earlier query
            // remains.
            if ( errors_.Count <= 0 )
            {
                textUpper_.text = string.Empty;
                return;
            }
            for ( int index = 0 ; index < errors_.Count ; ++index )
            {
                // For example, main_ 5 with sub_ 2 gives "ERROR(5-2) message"; a sub_ of 0 or less
                // prints only the main code, padded with spaces.
                if ( 0 < errors_[index].sub_ )
                {
                    stringBuilder_.AppendFormat("ERROR({0}-{1}) {2}\n", errors_[index].main_, errors_[index].sub_, errors_[index].message_);
                }
                else
                {
                    stringBuilder_.AppendFormat("ERROR({0})   {1}\n", errors_[index].main_, errors_[index].message_);
                }
            }
            textUpper_.text = stringBuilder_.ToString();
        }

        private void Awake()
        {
            CommonContext context = ContextBase<CommonContext>.Instance;
            // Test mode is switched off on creation, and this class never switches it back on.
            context.EnableTestMode = false;
            printLib_ = context.PrintLib;

            textUpper_.text = string.Empty;
            textCenter_.text = string.Empty;
            textBottom_.text = string.Empty;

            // The handlers below are named after each State value with _Init and _Proc suffixes;
            // nothing in this class calls them directly.
            mode_ = new Mode<CommonPrinterErrorDialog, State>(this);
        }

        private void Start()
        {
            animator_.SetTrigger(CommonStatic.AnimID_In);
        }

        private void Update()
        {
            mode_.update();
        }

        private void createUnknownError()
        {
            errors_.Clear();
            Error error = new Error();
            // Uses the fixed UnknownErrorID, so after this call the list always holds exactly one
            // entry.
            PrintLib.convertToGameError(out error.main_, out error.sub_, out error.message_, out error.help_, UnknownErrorID);
            errors_.Add(error);
        }

        private void createError(PrintLib.QueryStatus queryStatus)
        {
            errors_.Clear();
            Error error = new Error();
            // A zero or negative result means no error, and the list stays empty after the Clear
            // above.
            if ( queryStatus.result_ <= 0 )
            {
                return;
            }

            /* 空ホロエラーは独自に処理する */
            if ( EmptyHoloErrorID == queryStatus.result_ )
            {
                emptyHoloErrored_ = true;
            }

            PrintLib.convertToGameError(out error.main_, out error.sub_, out error.message_, out error.help_, queryStatus.result_);
            // A main_ of 0 from the conversion marks a code with nothing to display, so that code
            // is not listed.
            if ( 0 != error.main_ )
            {
                errors_.Add(error);
            }
        }

        private void createError(PrintLib.QueryGetErrorStatus getErrorStatus)
        {
            errors_.Clear();
            Error error = new Error();
            // errorStatus_ is read as a list that ends at the first value of 0 or less. For
            // example, codes A, A, B, 0, C add A and B only: the second A matches on main_ and
            // sub_, and C comes after the terminator.
            for ( int index = 0 ; index < getErrorStatus.errorStatus_.Length ; ++index )
            {
                if ( getErrorStatus.errorStatus_[index] <= 0 )
                {
                    break;
                }

                /* 空ホロエラーは独自に処理する */
                if ( EmptyHoloErrorID == getErrorStatus.errorStatus_[index] )
                {
                    emptyHoloErrored_ = true;
                }

                // The same struct local is reused on every pass; List.Add stores a copy, so
                // earlier entries are not changed.
                PrintLib.convertToGameError(out error.main_, out error.sub_, out error.message_, out error.help_, getErrorStatus.errorStatus_[index]);
                if ( 0 == error.main_ ){
                    continue;
                }
                // Duplicates are judged on the converted main_ and sub_ pair, so two raw codes
                // that map to the same pair appear once.
                bool overlapping = false;
                for ( int indexDest = 0 ; indexDest < errors_.Count ; ++indexDest )
                {
                    if ( errors_[indexDest].main_ == error.main_ )
                    {
                        if ( errors_[indexDest].sub_ == error.sub_ )
                        {
                            overlapping = true;
                            break;
                        }
                    }
                }
                if ( !overlapping )
                {
                    errors_.Add(error);
                    // Scanning stops once MaxErrors (6) entries are held, and the remaining codes
                    // are not read.
                    if ( MaxErrors <= errors_.Count ){
                        break;
                    }
                }
            }
        }

        private void updateSelect()
        {
            stringBuilder_.Length = 0;
            // The clamp keeps any out-of-range value on one of the two drawn rows.
            selected_ = Mathf.Clamp(selected_, 0, 1);
            switch ( selected_ )
            {
            case 0:
                stringBuilder_.Append(LeftSpace);
                stringBuilder_.AppendFormat("→　{0}\n", TextIDEnum.getText(TextID.ErrorPrintSelectMenu0));
                stringBuilder_.Append(LeftSpace);
                stringBuilder_.AppendFormat("　　{0}", TextIDEnum.getText(TextID.ErrorPrintSelectMenu1));
                break;
            case 1:
                stringBuilder_.Append(LeftSpace);
                stringBuilder_.AppendFormat("　　{0}\n", TextIDEnum.getText(TextID.ErrorPrintSelectMenu0));
                stringBuilder_.Append(LeftSpace);
                stringBuilder_.AppendFormat("→　{0}", TextIDEnum.getText(TextID.ErrorPrintSelectMenu1));
                break;
            default:
                break;
            }
            textCenter_.text = stringBuilder_.ToString();
            textBottom_.text = TextIDEnum.getText(TextID.ErrorPrintSelectCommand);
        }

        private void Select_Init()
        {
            selected_ = 0;
            updateSelect();
            textTitle_.text = TitleError;
        }

        private void Select_Proc()
        {
            Arcade.AMManager amManager = ContextBase<CommonContext>.Instance.AMManager;
            // Test confirms the highlighted row; because of the else, a Service press in the same
            // frame is ignored.
            if ( amManager.JVS.getTriggerOn(Arcade.JVS.Button.Test) )
            {
                switch ( selected_ )
                {
                case 0:
                    mode_.set( State.Restore );
                    break;
                case 1:
                    mode_.set( State.TestMode );
                    break;
                }
            }
            else if ( amManager.JVS.getTriggerOn(Arcade.JVS.Button.Service) )
            {
                switch ( selected_ )
                {
                case 0:
                    // Service toggles between the two rows and redraws them.
                    selected_ = 1;
                    break;
                case 1:
                    selected_ = 0;
                    break;
                }
                updateSelect();
            }
        }

        private void updateRestore()
        {
            // updaterError finishes with stringBuilder_ before it is cleared here for the help
            // lines, so these calls must stay in this order.
            updaterError();
            stringBuilder_.Length = 0;
            for ( int index = 0 ; index < errors_.Count ; ++index )
            {
                // One help line per listed error, in the same order as the upper text.
                stringBuilder_.AppendFormat("{0}\n", errors_[index].help_);
            }
            textCenter_.text = stringBuilder_.ToString();
            textBottom_.text = TextIDEnum.getText(TextID.ErrorPrintRestoreMenu);
        }

        private void Restore_Init()
        {
            updateRestore();
            textTitle_.text = TitleRestore;

            // Restarts the QueryWaitTime delay each time Restore is entered, including after an
            // error status check that still reports errors.
            time_ = 0.0f;
        }

        private void Restore_Proc()
        {
            Arcade.AMManager amManager = ContextBase<CommonContext>.Instance.AMManager;
            if ( amManager.JVS.getTriggerOn(Arcade.JVS.Button.Test) )
            {
                // Test cancels the recovery check and returns to the menu.
                mode_.set( State.Select );
                return;
            }
            if ( QueryWaitTime <= time_ )
            {
                // If the request is refused, time_ stays past the delay, so the request is retried
                // every frame until it is accepted.
                if ( PrintLib.Result.Success == printLib_.addRequest(out future_, queryGetErrorStatus_) )
                {
                    mode_.set( State.RestoreGetError );
                }
            }
            else
            {
                time_ += Time.deltaTime;
            }
        }

        private void RestoreGetError_Proc()
        {
            Arcade.AMManager amManager = ContextBase<CommonContext>.Instance.AMManager;
            if ( amManager.JVS.getTriggerOn(Arcade.JVS.Button.Test) )
            {
                mode_.set( State.Select );
                return;
            }
            // errors_ is rebuilt from the finished query; any remaining error goes back to Restore
            // to redraw and query again, and an empty result moves on to status polling.
            if ( future_.IsReady )
            {
                createError( queryGetErrorStatus_ );
                if ( errors_.Count <= 0 )
                {
                    /* エラー復旧待機 */
                    mode_.set( State.WaitStatus );
                }
                else
                {
                    mode_.set( State.Restore );
                }
            }
        }

        private void updateTestMode()
        {
            stringBuilder_.Length = 0;
            selected_ = Mathf.Clamp(selected_, 0, 1);
            stringBuilder_.Append(TextIDEnum.getText(TextID.ErrorPrintTestMode));
            stringBuilder_.Append("\n");
            switch ( selected_ )
            {
            case 0:
                stringBuilder_.Append(LeftSpace);
                stringBuilder_.AppendFormat("→　{0}\n", TextIDEnum.getText(TextID.ErrorPrintTestMenu0));
                stringBuilder_.Append(LeftSpace);
                stringBuilder_.AppendFormat("　　{0}", TextIDEnum.getText(TextID.ErrorPrintTestMenu1));
                break;
            case 1:
                stringBuilder_.Append(LeftSpace);
                stringBuilder_.AppendFormat("　　{0}\n", TextIDEnum.getText(TextID.ErrorPrintTestMenu0));
                stringBuilder_.Append(LeftSpace);
                stringBuilder_.AppendFormat("→　{0}", TextIDEnum.getText(TextID.ErrorPrintTestMenu1));
                break;
            default:
                break;
            }
            textCenter_.text = stringBuilder_.ToString();
            textBottom_.text = TextIDEnum.getText(TextID.ErrorPrintSelectCommand);
        }

        private void TestMode_Init()
        {
            // Opens with the second row highlighted, so an immediate Test press returns to Select
            // unless Service is pressed first.
            selected_ = 1;
            updateTestMode();
        }

        private void TestMode_Proc()
        {
            Arcade.AMManager amManager = ContextBase<CommonContext>.Instance.AMManager;
            if ( amManager.JVS.getTriggerOn(Arcade.JVS.Button.Test) )
            {
                switch ( selected_ )
                {
                case 0:
                    // Row 0 leaves for test mode, and row 1 goes back to the error menu.
                    mode_.set( State.ToTestMode );
                    break;
                case 1:
                    mode_.set( State.Select );
                    break;
                default:
                    break;
                }
            }
            else if ( amManager.JVS.getTriggerOn(Arcade.JVS.Button.Service) )
            {
                switch ( selected_ )
                {
                case 0:
                    selected_ = 1;
                    break;
                case 1:
                    selected_ = 0;
                    break;
                }
                updateTestMode();
            }
        }

        private void ToTestMode_Init()
        {
            // The printer library is cleared before the caller is told; nothing here destroys the
            // dialog.
            printLib_.clear();
            if ( null != onFinish_ ){
                onFinish_(Result.TestMode);
            }
        }

        private void WaitStatus_Init()
        {
            textUpper_.text = TextIDEnum.getText(TextID.ErrorPrintRestoreWait);
            textCenter_.text = string.Empty;
            textBottom_.text = string.Empty;

            // A refused status request is shown as the unknown error and sends the operator back
            // to the menu.
            if ( PrintLib.Result.Success != printLib_.addRequest(out future_, queryStatus_) )
            {
                createUnknownError();
                updaterError();
                mode_.set( State.Select );
                return;
            }
        }

        private void WaitStatus_Proc()
        {
            if ( future_.IsReady )
            {
                // printLib_ is cleared as soon as the reply arrives, before its result_ is
                // examined.
                printLib_.clear();
                switch ( queryStatus_.result_ )
                {
                // Result 0 is the only code that leads to End.
                case 0:
                    mode_.set( State.End );
                    break;
                // These codes are queried again after QueryWaitTime and are not shown as errors.
                case 2100:
                case 2101:
                case 2102:
                case 2103:
                case 2105:
                case 2107:
                case 2150:
                    mode_.set( State.WaitStatusQuery );
                    break;
                default:
                {
                    createError(queryStatus_);
                    // Other codes are converted; a displayable error goes back to the menu with
                    // the new text, and anything else keeps polling.
                    if ( 0 < errors_.Count )
                    {
                        updaterError();
                        mode_.set( State.Select );
                    }
                    else
                    {
                        /* エラーで無ければ取得し続ける */
                        mode_.set( State.WaitStatusQuery );
                    }
                }
                    break;
                }
            }
        }

        private void WaitStatusQuery_Init()
        {
            time_ = 0.0f;
        }

        private void WaitStatusQuery_Proc()
        {
            time_ += Time.deltaTime;
            // Waits QueryWaitTime (0.5 s) before returning to WaitStatus.
            if ( QueryWaitTime <= time_ ){
                mode_.set( State.WaitStatus );
            }
        }

        private void End_Init()
        {
            time_ = 0.0f;
            // An empty-holo code seen at any point clears the holo print count in backup settings
            // once the printer has recovered; resetting the flag first keeps this to a single
            // clear.
            if ( emptyHoloErrored_ )
            {
                emptyHoloErrored_ = false;
                ContextBase<CommonContext>.Instance.AMManager.Backup.Setting.clearHoloPrintCount();
            }
        }

        private void End_Proc()
        {
            // Two phases: time_ counts up to 1 s, the out trigger is set on the frame it crosses,
            // and later frames wait for the out state to finish.
            if ( 1.0f <= time_ )
            {
                AnimatorStateInfo animStateInfo = animator_.GetCurrentAnimatorStateInfo(0);
                if ( animStateInfo.shortNameHash != CommonStatic.AnimID_Out || animStateInfo.normalizedTime < 1.0f ){
                    return;
                }
                // The caller is told before the object is destroyed and the error dialog canvas
                // layer is removed.
                if ( null != onFinish_ ){
                    onFinish_(Result.Success);
                }
                // Detached from its parent first, since Destroy only takes effect at the end of
                // the frame.
                transform.SetParent(null);
                Destroy(gameObject);
                ContextBase<CommonContext>.Instance.ContextUI.removeCanvas(CommonStatic.CanvasLayer.ErrorDialog, false);
            }
            else
            {
                time_ += Time.deltaTime;
                if ( 1.0f <= time_ )
                {
                    animator_.SetTrigger(CommonStatic.AnimID_Out);
                }
            }
        }
    }
}
