/*
 * Tracks one user's history for one gacha: daily and total roll counts and a boost counter.
 * Whether boost is active is worked out on each read by looking up the gacha definition in the
 * gacha context and comparing the counter with its required count; a gacha the context cannot find
 * is never boosted. AddBoost raises the counter, ConsumeBoost spends one threshold's worth, and
 * copyFrom and copyTo exchange the record in its server form.
 */
using CardMaker.Common;

namespace CardMaker.CHU {

    /// <summary>
    /// ユーザーごとのガチャ利用状況
    /// </summary>
    public class CHUUserGacha {

        //ガチャ履歴
        private UserGacha userGacha_ = new UserGacha();

        public CHUUserGacha(int id) {
            userGacha_.gachaId = id;
        }

        public int ID {
            get { return userGacha_.gachaId; }
        }

        public int BoostCnt {
            get { return userGacha_.ceilingGachaCnt; }
        }

        public bool IsBoostNow {
            get {
                CHUGameGacha gameGacha = CommonContext.Instance.CHUGachaContext.findGacha(ID);
                if (gameGacha == null) {
                    return false;
                }
                // Boost is active once the counter reaches the required count, and stays active
                // past it.
                return (BoostCnt >= gameGacha.BoostNeedCnt) ? true : false;
            }
        }

        public int TotalGachaCount {
            get {
                return userGacha_.totalGachaCnt;
            }
            set {
                userGacha_.totalGachaCnt = value;
            }
        }

        public int DailyGachaCount {
            get { return userGacha_.dailyGachaCnt; }
            set {
                userGacha_.dailyGachaCnt = value;
            }
        }

        public void AddBoost() {
            userGacha_.ceilingGachaCnt++;
        }

        public void ConsumeBoost() {
            if (!IsBoostNow) {
                return; //ブーストしてない
            }
            CHUGameGacha gameGacha = CommonContext.Instance.CHUGachaContext.findGacha(ID);
            if (gameGacha == null) {
                return;
            }
            if (BoostCnt < gameGacha.BoostNeedCnt) {
                return; // ブーストが足りない（到達チェック）
            }
            // Spends exactly one threshold; for example a counter of 7 with a required count of 5
            // leaves 2.
            userGacha_.ceilingGachaCnt -= gameGacha.BoostNeedCnt;
        }

        /// <summary>
        /// 1セットガチャを引いた時に回数を増加させる
        /// </summary>
        /// <param name="gachaType">ガチャの種類</param>
        public void RollGacha1Set(CHUStatic.GachaRollCount gachaType) {
            int rollCount = CHUStatic.getRollCount(gachaType);
            // Roll types that yield no positive count leave both counters unchanged.
            if (rollCount <= 0) {
                return;
            }
            userGacha_.dailyGachaCnt += rollCount;
            userGacha_.totalGachaCnt += rollCount;
        }

        /// <summary>
        /// UserGachaとしてコピー
        /// </summary>
        /// <param name="userGacha">元データ</param>
        public void copyFrom(UserGacha userGacha) {
            if (userGacha != null) {
                userGacha_ = userGacha.Clone();
            }
        }

        /// <summary>
        /// UserGachaにコピー（nullにはならない）
        /// </summary>
        /// <param name="dstUserGacha">出力先</param>
        public void copyTo(out UserGacha dstUserGacha) {
            dstUserGacha = userGacha_.Clone();
        }
    }
}
