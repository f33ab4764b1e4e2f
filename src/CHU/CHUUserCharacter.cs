namespace CardMaker.CHU {

    /// <summary>
    /// ユーザーのキャラクターデータ
    /// </summary>
    public class CHUUserCharacter {

        private long userCharacter_ = 0;

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public CHUUserCharacter() {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="userCharacter">ユーザーキャラクター</param>
        public CHUUserCharacter(long userCharacter) {
            userCharacter_ = userCharacter;
        }

        /// <summary>
        /// キャラクターID
        /// </summary>
        public int ID {
            // The character ID is the low 32 bits of the stored value, taken by an int cast.
            get { return (int)userCharacter_; }
        }
    }
}
