/*
 * Holds per-title constants and decides whether a drive belongs to one title. CheckSerial rejects
 * a drive unless it is removable, carries the expected volume label and reports a device serial.
 * It then loads a stored serial, looked up by the drive name joined with the title's serial name
 * and that title's key and IV, and accepts the drive only on an exact match. CheckSerialMU3,
 * CheckSerialCHU and CheckSerialMAI each pass their title's constants to it.
 */
using System.IO;

namespace CardMaker.Common
{
    /// <summary>
    /// 特定GamesPaceのドライブをチェックするスタティック関数.
    /// </summary>
    public static class UserSupport
    {
        #region MU3

        // MU3特定ドライブチェック用キー
        public const string MU3UserSupportKey            = "<USER_SUPPORT_KEY>";
        public const string MU3UserSupportSerialKey      = "<MU3_SERIAL_KEY>";
        public const string MU3UserSupportInitialVector  = "<MU3_INITIAL_VECTOR>";

        // MU3特定ドライブ条件
        public const string MU3Volume = "CARDMAKER";
        /// <summary>
        /// Appended to the drive name to form the lookup passed to Security.loadSerial.
        /// </summary>
        public const string MU3Serial = "mu3_serial";

        // MU3仕様ファイル
        public const string MU3Extension = "*.ogkp";  // 初期設定ファイル

        #endregion // MU3

        #region CHU

        // CHU特定ドライブチェック用キー
        public const string CHUUserSupportKey           = "<USER_SUPPORT_KEY>";
        public const string CHUUserSupportSerialKey     = "<CHU_SERIAL_KEY>";
        public const string CHUUserSupportInitialVector = "<CHU_INITIAL_VECTOR>";

        // CHU特定ドライブ条件
        public const string CHUVolume = "CARDMAKER";
        public const string CHUSerial = "chu_serial";

        // CHU仕様ファイル
        public const string CHUExtension = "*.chup";  // 初期設定ファイル

        #endregion // CHU

        #region MAI

        // MAI特定ドライブチェック用キー
        public const string MAIUserSupportKey           = "<USER_SUPPORT_KEY>";
        public const string MAIUserSupportSerialKey     = "<MAI_SERIAL_KEY>";
        public const string MAIUserSupportInitialVector = "<MAI_INITIAL_VECTOR>";

        // MAI特定ドライブ条件
        public const string MAIVolume = "CARDMAKER";
        public const string MAISerial = "mai_serial";

        // MAI仕様ファイル
        public const string MAIExtension = "*.maip";  // 初期設定ファイル

        #endregion // MAI

        #region Check Serial

        /// <summary>
        /// ドライブのシリアルチェック.
        /// </summary>
        /// <param name="driveInfo">Drive info.</param>
        /// <param name="volume">Volume Label</param>
        /// <param name="serial">Serial</param>
        /// <param name="serialKey">Key</param>
        /// <param name="initialVector">IV</param>
        /// <returns>Result</returns>
        public static bool CheckSerial(Win32.DriveInfo driveInfo, string volume, string serial, string serialKey, string initialVector)
        {
            // リムーバブルドライブ以外はダメ
            if(driveInfo.type_ != (uint)Win32.DriveType.DRIVE_REMOVABLE)
            {
                return false;
            }

            // volumeが違うドライブはダメ
            if(volume != driveInfo.volumeName_)
            {
                return false;
            }

            // デバイスシリアル取得
            string deviceSerial = Win32.getDeviceSerial(driveInfo.name_[0]);
            if(string.IsNullOrEmpty(deviceSerial))
            {
                return false;
            }

            // driveInfoのドライブ名＋serialが特定ドライブの条件
            string driveSerial = driveInfo.name_ + serial;

            // driveSerialをキーにしてserialKeyで暗号化されているデフォルトシリアルを取得
            string defaultSerial = Security.loadSerial(driveSerial, serialKey, initialVector);
            // A null or empty stored serial rejects the drive before any comparison.
            if(string.IsNullOrEmpty(defaultSerial))
            {
                return false;
            }

            // デフォルトシリアルとデバイスシリアルが一致してればいいドライブ
            if(deviceSerial == defaultSerial)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// MU3特定ドライブチェック.
        /// </summary>
        /// <param name="driveInfo">Drive info.</param>
        /// <returns>true is MU3 device.</returns>
        public static bool CheckSerialMU3(Win32.DriveInfo driveInfo)
        {
            return CheckSerial(driveInfo, MU3Volume, MU3Serial, MU3UserSupportSerialKey, MU3UserSupportInitialVector);
        }

        /// <summary>
        /// CHU特定ドライブチェック.
        /// </summary>
        /// <param name="driveInfo">Drive info.</param>
        /// <returns>true is CHU device.</returns>
        public static bool CheckSerialCHU(Win32.DriveInfo driveInfo)
        {
            return CheckSerial(driveInfo, CHUVolume, CHUSerial, CHUUserSupportSerialKey, CHUUserSupportInitialVector);
        }

        /// <summary>
        /// MAI特定ドライブチェック.
        /// </summary>
        /// <param name="driveInfo">Drive info.</param>
        /// <returns>true is MAI device.</returns>
        public static bool CheckSerialMAI(Win32.DriveInfo driveInfo)
        {
            return CheckSerial(driveInfo, MAIVolume, MAISerial, MAIUserSupportSerialKey, MAIUserSupportInitialVector);
        }

        #endregion // Check Serial
    }
}
