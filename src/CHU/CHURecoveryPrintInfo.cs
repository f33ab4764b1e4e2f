/*
 * Holds the print states a user can recover and answers whether recovery is possible and which
 * state sits at a given position. The array starts empty, so both queries work before
 * setPrintState is first called.
 */
namespace CardMaker.CHU {

    /// <summary>
    /// リカバリープリント情報
    /// </summary>
    public class CHURecoveryPrintInfo {

        private UserCardPrintState[] printStateList_ = new UserCardPrintState[0];

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public CHURecoveryPrintInfo() {
        }

        /// <summary>
        /// リカバリープリントが存在し、リカバリーできるかどうか
        /// </summary>
        /// <returns>true：リカバリープリントが存在しリカバリーできる、false：リカバリーできない</returns>
        public bool existsRecoveryPrint() {
            // True once at least one print state is stored; an empty array means there is nothing
            // to recover.
            return printStateList_.Length >= 1;
        }

        /// <summary>
        /// インデックスから、印刷状態を取得
        /// </summary>
        /// <param name="index">インデックス</param>
        /// <returns>印刷状態（indexが不正な場合は、nullを返す）</returns>
        public UserCardPrintState getCardByIndex(int index) {
            // Out-of-range indices, negatives included, return null instead of throwing.
            if (0 <= index && index < printStateList_.Length) {
                return printStateList_[index];
            }
            return null;
        }

        /// <summary>
        /// 印刷状態の設定
        /// </summary>
        /// <param name="printStateList">印刷状態のリスト</param>
        public void setPrintState(UserCardPrintState[] printStateList) {
            printStateList_ = printStateList;
        }
    }
}
