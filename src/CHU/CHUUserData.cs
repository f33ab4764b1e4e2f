/*
 * Wraps the UserData record received from the server, giving null-tolerant reads of name, level
 * and medals, clamping medal changes and display values, and stamping the current location and
 * machine into the record. copyFrom and copyTo pass Clone() results, so the stored record is never
 * the caller's object.
 */
using CardMaker.Common;
using AMDaemon;
using AMDaemon.Allnet;
using CardMaker.CHU.DB;

namespace CardMaker.CHU {

    /// <summary>
    /// サーバから取得したユーザーデータUserDataのRapper
    /// </summary>
    public class CHUUserData {

        private UserData userData_ = new UserData();

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public CHUUserData() {
        }

        /// <summary>
        /// ユーザー名
        /// </summary>
        public string UserName {
            get { return (userData_ != null) ? userData_.userName : string.Empty; }
        }

        /// <summary>
        /// レベル
        /// </summary>
        public int Level {
            get { return (userData_ != null) ? userData_.level : 0; }
        }

        public UserEmoney UserEmoney {
            get { return (userData_.userEmoney); }
            set { userData_.userEmoney = value; }
        }

        /// <summary>
        /// メダル枚数（実際に持っている）
        /// </summary>
        public int MedalReal {
            get { return (userData_ != null) ? userData_.medal : 0; }
        }

        /// <summary>
        /// メダル枚数（表示用に枚数制限後）
        /// </summary>
        public int MedalDisp {
            get {
                // The shown value is held between 0 and the medal display maximum, not the real
                // maximum that addMedal_sub caps against.
                return Utility.clamp(MedalReal, 0, GamePointIDEnum.getDispMax(GamePointID.MaxMedal));
            }
        }

        /// <summary>
        /// UserDataとしてコピー
        /// </summary>
        /// <param name="srcUserData">元のUserData</param>
        public void copyFrom(UserData srcUserData) {
            // A null source leaves the current data in place.
            if (srcUserData != null) {
                userData_ = srcUserData.Clone();
            }
        }

        /// <summary>
        /// UserDataにコピー（nullにはならない）
        /// </summary>
        /// <param name="dstUserData">出力先</param>
        public void copyTo(out UserData dstUserData) {
            dstUserData = userData_.Clone();
        }

        /// <summary>
        /// 場所系の値を更新
        /// </summary>
        public void updatePlace() {
            userData_.lastGameId = AMDaemon.System.GameId;
            userData_.lastPlaceId = (int)Auth.LocationId;
            userData_.lastPlaceName = Auth.LocationName;
            userData_.lastRegionId = Auth.RegionCode;
            // Only the first region name is stored.
            userData_.lastRegionName = Auth.RegionNames[0];
            userData_.lastAllNetId = 0;
            userData_.lastClientId = AMDaemon.System.KeychipId.ShortValue;
        }

        public void addMedal_sub(int addVal) {
            // Additions are capped at the real medal maximum; a negative value instead subtracts
            // its magnitude through Utility.subClamped.
            if (addVal >= 0) {
                userData_.medal = Utility.addClamped(
                    MedalReal,
                    addVal,
                    GamePointIDEnum.getRealMax(GamePointID.MaxMedal)
                );
            } else {
                userData_.medal = Utility.subClamped(
                    MedalReal,
                    global::System.Math.Abs(addVal)
                );
            }
        }
    }
}
