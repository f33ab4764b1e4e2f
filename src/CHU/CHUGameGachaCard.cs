using CardMaker.CHU.ChuniStudio;

namespace CardMaker.CHU {

    /// <summary>
    /// カードガシャの仕様データ
    /// </summary>
    public class CHUGameGachaCard {

        /// <summary>
        /// Starts as an empty card so the getters still work when the constructor is given null.
        /// </summary>
        private GameGachaCard gameGachaCard_ = new GameGachaCard();

        /// <summary>
        /// コンストラクタ
        /// </summary>
        private CHUGameGachaCard() {
        }

        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="card"></param>
        public CHUGameGachaCard(GameGachaCard card) {
            if (card == null) {
                return;
            }
            // Stores a clone, so later changes to the caller's card do not reach this object.
            gameGachaCard_ = card.Clone();
        }

        /// <summary>
        /// ガチャID
        /// </summary>
        public int GachaId {
            get { return gameGachaCard_.gachaId; }
        }

        /// <summary>
        /// カードID
        /// </summary>
        public int CardId {
            get { return gameGachaCard_.cardId; }
        }

        /// <summary>
        /// ガシャ排出率
        /// </summary>
        public CardRareType Rarity {
            get { return (CardRareType)gameGachaCard_.rarity; }
        }

        /// <summary>
        /// ガチャ仕様データをGameGachaCardにコピーする
        /// </summary>
        /// <param name="card"></param>
        public void copyTo(out GameGachaCard card) {
            // Hands out a fresh clone each time, so the caller cannot change the stored data
            // through it.
            card = gameGachaCard_.Clone();
        }
    }
}
