/*
 * Holds the short profile taken from a preview response: name, level, medals, login flag and last
 * data version. copyFrom fills every field from the response, while clear resets only the name.
 * Medals are kept as received and are clamped only when read through MedalDisp.
 */
using CardMaker.CHU.DB;
using CardMaker.Common;

namespace CardMaker.CHU {

    /// <summary>
    /// 簡易ユーザ表示データ
    /// </summary>
    public class CHUUserPreview {

        private int level_ = 0;
        private int medal_ = 0;
        private bool isLogin_ = false;
        private string userName_ = string.Empty;
        private Version lastDataVersion_ = new Version();

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public CHUUserPreview() {
        }

        /// <summary>
        /// 名前
        /// </summary>
        public string UserName {
            get { return userName_; }
        }

        /// <summary>
        /// レベル（最新）
        /// </summary>
        public int Level {
            get { return level_; }
        }

        /// <summary>
        /// メダル枚数（実際に持っている）
        /// </summary>
        public int MedalReal {
            get { return medal_; }
        }

        /// <summary>
        /// メダル枚数（表示用に枚数制限後）
        /// </summary>
        public int MedalDisp {
            get {
                // Held between 0 and the medal display maximum.
                return Utility.clamp(MedalReal, 0, GamePointIDEnum.getDispMax(GamePointID.MaxMedal));
            }
        }

        /// <summary>
        /// ログイン済みかどうか
        /// </summary>
        public bool IsLogin {
            get {
                return isLogin_;
            }
        }

        /// <summary>
        /// 最終のデータバージョン
        /// </summary>
        public Version LastDataVersion {
            get { return lastDataVersion_; }
        }

        public void clear() {
            userName_ = string.Empty;
        }

        public void copyFrom(GetUserPreviewResponse userPreview) {
            userName_ = userPreview.userName;
            level_ = userPreview.level;
            medal_ = userPreview.medal;
            isLogin_ = userPreview.isLogin;
            // The version is filled through Version.TryParse, and its return value is not checked.
            Version.TryParse(userPreview.lastDataVersion, out lastDataVersion_);
        }
    }
}
