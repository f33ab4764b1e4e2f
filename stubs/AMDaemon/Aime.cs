// Stand-in for AMDaemon.Aime: one card reader unit; a card is presented by AMDAEMON_ACCESS_CODE (aime id AMDAEMON_AIME_ID) at each scan, or by a test's PresentCard.
namespace AMDaemon
{
    public enum AimeCommand
    {
        UpdateCardInfo,
    }

    public enum AimeLedStatus
    {
        Off,
        Scanning,
        Success,
        Error,
    }

    public enum AimeLogStatus
    {
        Login,
        Logout,
    }

    public enum AimeErrorCategory
    {
        None,
        LibInit,
        Reader,
        DBAccess,
    }

    public struct AimeId
    {
        public AimeId(uint value)
        {
            Value = value;
        }

        public uint Value { get; private set; }

        /// <summary>Zero is no id.</summary>
        public bool IsValid { get { return 0 != Value; } }
    }

    /// <summary>The 20-digit number of a card.</summary>
    public sealed class AccessCode
    {
        readonly string value_;

        public AccessCode(string value)
        {
            value_ = value;
        }

        public override string ToString()
        {
            return value_;
        }
    }

    public sealed class AimeResult
    {
        public AimeResult(AimeId aimeId, AccessCode accessCode)
        {
            AimeId = aimeId;
            AccessCode = accessCode;
        }

        public AimeId AimeId { get; private set; }

        public AccessCode AccessCode { get; private set; }

        /// <summary>The reader gets no key from a card here.</summary>
        public string DorbetorIdAuthKey { get { return string.Empty; } }
    }

    public sealed class AimeErrorInfo
    {
        public AimeErrorInfo(AimeErrorCategory category)
        {
            Category = category;
        }

        public AimeErrorCategory Category { get; private set; }
    }

    public static class Aime
    {
        static readonly AimeUnit[] units_ = { new AimeUnit() };

        public static int UnitCount { get { return units_.Length; } }

        public static AimeUnit[] Units { get { return units_; } }

        /// <summary>No firmware update is ever pending on the stand-in unit.</summary>
        public static bool IsFirmUpdating { get { return false; } }

        public static float FirmUpdateProgress { get { return 0f; } }

        /// <summary>The card database sits behind network authentication.</summary>
        public static bool IsDBAlive { get { return Allnet.Auth.IsGood; } }

        /// <summary>Goes to the card database, so only while it is alive.</summary>
        public static bool SendLog(AimeId aimeId, AimeLogStatus status, int value0 = 0, int value1 = 0)
        {
            return IsDBAlive;
        }
    }

    /// <summary>
    /// A started scan keeps the unit busy; the next daemon tick with a card presented ends it with a
    /// result, or with a Reader error when the access code is not 20 digits.
    /// </summary>
    public sealed class AimeUnit
    {
        bool isBusy_;
        AimeResult result_;
        AimeErrorInfo errorInfo_ = new AimeErrorInfo(AimeErrorCategory.None);
        string presentedCode_;
        uint presentedAimeId_;

        public bool IsBusy { get { return isBusy_; } }

        public bool HasConfirm { get { return false; } }

        public bool HasResult { get { return null != result_; } }

        public bool HasError { get { return AimeErrorCategory.None != errorInfo_.Category; } }

        public AimeResult Result { get { return result_; } }

        public AimeErrorInfo ErrorInfo { get { return errorInfo_; } }

        public AimeLedStatus LedStatus { get; private set; }

        public bool Start(AimeCommand command)
        {
            if (isBusy_) {
                return false;
            }
            isBusy_ = true;
            result_ = null;
            errorInfo_ = new AimeErrorInfo(AimeErrorCategory.None);
            return true;
        }

        public bool Cancel()
        {
            isBusy_ = false;
            return true;
        }

        public void SetLedStatus(AimeLedStatus status)
        {
            LedStatus = status;
        }

        /// <summary>Holds a card over the reader until the next scan takes it (for tests).</summary>
        public void PresentCard(string accessCode, uint aimeId)
        {
            presentedCode_ = accessCode;
            presentedAimeId_ = aimeId;
        }

        internal void execute()
        {
            if (!isBusy_) {
                return;
            }
            string code = presentedCode_;
            uint aimeId = presentedAimeId_;
            if (null == code) {
                code = Settings.AccessCode;
                if (null == code) {
                    return;
                }
                aimeId = Settings.AimeId;
            }
            presentedCode_ = null;
            isBusy_ = false;
            if (isAccessCode(code)) {
                result_ = new AimeResult(new AimeId(aimeId), new AccessCode(code));
            } else {
                errorInfo_ = new AimeErrorInfo(AimeErrorCategory.Reader);
            }
        }

        static bool isAccessCode(string code)
        {
            if (20 != code.Length) {
                return false;
            }
            foreach (char c in code) {
                if (c < '0' || '9' < c) {
                    return false;
                }
            }
            return true;
        }
    }
}
