/*
 * Runs a printer recovery dialog that reads no operator input. mode_ cycles between Restore, which
 * shows the current errors with help text and queries the printer's error status after
 * QueryWaitTime, and the status polling states entered once no error is reported. The printer
 * library comes from the caller through initialize, which must run before the first query uses it.
 * When a status query reads 0, End plays the out animation, reports Success through onFinish_ and
 * destroys the object. Any error found on the way sends the loop back to Restore, so the dialog
 * stays up until the printer recovers.
 */
namespace CardMaker.Common
{
    using CardMaker.Common.DB;
    using Future;
    using System;
    using System.Collections.Generic;
    using System.Text;
    using UnityEngine;

    public class CommonSimplePrinterErrorDialog : MonoBehaviour
    {
        #region SerializedMembarValues

        [SerializeField] private Animator animator_;
        [SerializeField] private MU3Text textTitle_;
        [SerializeField] private MU3Text textUpper_;
        [SerializeField] private MU3Text textCenter_;
        [SerializeField] private MU3Text textBottom_;

        #endregion SerializedMembarValues

        public enum State
        {
            Restore = 0,
            RestoreGetError,

            WaitStatus,
            WaitStatusQuery,

            End,
        }

        /// <summary>
        /// One displayable error: main_ and sub_ are the codes shown, message_ goes in the upper
        /// text and help_ in the restore instructions, all filled by PrintLib.convertToGameError.
        /// </summary>
        public struct Error
        {
            public int main_;
            public int sub_;
            public string message_;
            public string help_;
        }

        /// <summary>
        /// Upper bound on the entries taken from one error status query.
        /// </summary>
        public const int MaxErrors = 6;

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
        /// WaitStatus_Proc reads result_ once each request completes.
        /// </summary>
        private PrintLib.QueryStatus queryStatus_ = new PrintLib.QueryStatus();
        private PrintLib.QueryGetErrorStatus queryGetErrorStatus_ = new PrintLib.QueryGetErrorStatus();

        /// <summary>
        /// Only ever called with CommonPrinterErrorDialog.Result.Success.
        /// </summary>
        private Action<CommonPrinterErrorDialog.Result> onFinish_;

        private Mode<CommonSimplePrinterErrorDialog, State> mode_;

        /// <summary>
        /// Set when any code equals EmptyHoloErrorID; End_Init only resets it.
        /// </summary>
        private bool emptyHoloErrored_;

        private int selected_ = 0;

        /// <summary>
        /// Seconds accumulated in the current state; Restore, WaitStatusQuery and End each reset it
        /// on entry.
        /// </summary>
        private float time_;

        /// <summary>
        /// Shared by every text builder; each one clears it first, so one text must be copied out
        /// before another builder runs.
        /// </summary>
        private StringBuilder stringBuilder_ = new StringBuilder();

        private List<Error> errors_ = new List<Error>(MaxErrors);

        public void initialize(ushort result, PrintLib printLib, bool isIncorrectMaterial, Action<CommonPrinterErrorDialog.Result> onFinish)
        {
            // printLib_ is null until this runs, and every query and clear uses it.
            printLib_ = printLib;
            queryGetErrorStatus_.CheckCard = isIncorrectMaterial;
            onFinish_ = onFinish;
            queryStatus_.result_ = result;
            createError(queryStatus_);
            updaterError();
        }

        private void updaterError()
        {
            stringBuilder_.Length = 0;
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
            textUpper_.text = string.Empty;
            textCenter_.text = string.Empty;
            textBottom_.text = string.Empty;

            // The handlers below are named after each State value with _Init and _Proc suffixes;
            // nothing in this class calls them directly.
            mode_ = new Mode<CommonSimplePrinterErrorDialog, State>(this);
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
            // Uses the fixed UnknownErrorID, so the list always ends with exactly one entry.
            PrintLib.convertToGameError(out error.main_, out error.sub_, out error.message_, out error.help_, UnknownErrorID);
            errors_.Add(error);
        }

        private void createError(PrintLib.QueryStatus queryStatus)
        {
            errors_.Clear();
            Error error = new Error();
            // A zero or negative result means no error, and the list stays empty after the Clear.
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
            // A main_ of 0 marks a code with nothing to display, so it is not listed.
            if ( 0 != error.main_ )
            {
                errors_.Add(error);
            }
        }

        private void createError(PrintLib.QueryGetErrorStatus getErrorStatus)
        {
            errors_.Clear();
            Error error = new Error();
            // errorStatus_ ends at the first value of 0 or less. For example, codes A, A, B, 0, C
            // add A and B only: the second A repeats a main_ and sub_ pair, and C comes after the
            // terminator.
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

                // The struct local is reused on each pass; List.Add stores a copy, so earlier
                // entries stay intact.
                PrintLib.convertToGameError(out error.main_, out error.sub_, out error.message_, out error.help_, getErrorStatus.errorStatus_[index]);
                if ( 0 == error.main_ ){
                    continue;
                }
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
                    // Scanning stops once MaxErrors (6) entries are held.
                    if ( MaxErrors <= errors_.Count ){
                        break;
                    }
                }
            }
        }

        private void updateSelect()
        {
            stringBuilder_.Length = 0;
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

        private void updateRestore()
        {
            // updaterError finishes with stringBuilder_ before it is cleared for the help lines,
            // so this order must stay.
            updaterError();
            stringBuilder_.Length = 0;
            for ( int index = 0 ; index < errors_.Count ; ++index )
            {
                stringBuilder_.AppendFormat("{0}\n", errors_[index].help_);
            }
            textCenter_.text = stringBuilder_.ToString();
            textBottom_.text = TextIDEnum.getText(TextID.ErrorPrintRestoreMenu);
        }

        private void Restore_Init()
        {
            updateRestore();
            textTitle_.text = TitleRestore;

            // Restarts the QueryWaitTime delay on every entry, including each return from a failed
            // check.
            time_ = 0.0f;
        }

        private void Restore_Proc()
        {
            // A refused request leaves time_ past the delay, so it is retried every frame until
            // accepted.
            if ( QueryWaitTime <= time_ )
            {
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
            if ( future_.IsReady )
            {
                // Any remaining error sends the loop back to Restore to redraw and query again; an
                // empty result moves on to status polling.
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

        private void WaitStatus_Init()
        {
            textUpper_.text = TextIDEnum.getText(TextID.ErrorPrintRestoreWait);
            textCenter_.text = string.Empty;
            textBottom_.text = string.Empty;

            // A refused status request is shown as the unknown error and returns to Restore, which
            // keeps retrying.
            if ( PrintLib.Result.Success != printLib_.addRequest(out future_, queryStatus_) )
            {
                createUnknownError();
                updaterError();
                mode_.set( State.Restore );
                return;
            }
        }

        private void WaitStatus_Proc()
        {
            if ( future_.IsReady )
            {
                // printLib_ is cleared as soon as the reply arrives, before result_ is examined.
                printLib_.clear();
                switch ( queryStatus_.result_ )
                {
                // Result 0 is the only path to End and to destroying the dialog.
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
                    // Other codes are converted; a displayable error returns to Restore with the
                    // new text, and anything else keeps polling.
                    if ( 0 < errors_.Count )
                    {
                        updaterError();
                        mode_.set( State.Restore );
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
            if ( QueryWaitTime <= time_ ){
                mode_.set( State.WaitStatus );
            }
        }

        private void End_Init()
        {
            time_ = 0.0f;
            // The flag is only cleared here, and no other action follows an empty-holo code.
            if ( emptyHoloErrored_ )
            {
                emptyHoloErrored_ = false;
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
                // The caller is told before the object is detached and destroyed.
                if ( null != onFinish_ ){
                    onFinish_(CommonPrinterErrorDialog.Result.Success);
                }
                // Detached first, since Destroy only takes effect at the end of the frame.
                transform.SetParent(null);
                Destroy(gameObject);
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
