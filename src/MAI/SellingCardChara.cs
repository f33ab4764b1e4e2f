/*
 * Describes one character offered by a card on sale: its character ID from
 * MAIStudioHelper.getCharaId, the card ID, its index within the card and the days since the sale
 * started. IsNew is true below 14 days.
 */
using CardMaker;
using CardMaker.Common;
using MAiStudio = CardMaker.MAI.MaiStudio;

namespace CardMaker.MAI
{
    public class SellingCardChara
    {
        int charaId_;
        int cardId_;
        int charaPackOrder_; // カードを構成しているパータンの並び番号
        int sellPastDay_; // 販売されてから経った日数

        SellingCardChara() { }

        public SellingCardChara(int cardId, int charaIndex, int sellPastDay)
        {
            this.charaId_ = MAIStudioHelper.getCharaId(cardId, charaIndex);
            this.cardId_ = cardId;
            this.charaPackOrder_ = charaIndex;
            this.sellPastDay_ = sellPastDay;
        }

        public int CharaId
        {
            get
            {
                return charaId_;
            }
        }

        public int CardId
        {
            get
            {
                return cardId_;
            }
        }

        // New表示すべきかどうか
        public bool IsNew
        {
            get
            {
                return sellPastDay_ < 14;
            }
        }

        public int CharaPackOrder
        {
            get
            {
                return charaPackOrder_;
            }
        }

        public int SellPastDay
        {
            get
            {
                return sellPastDay_;
            }
        }

        /// <summary>
        /// Prefers the entry on sale for more days, and on equal days the lower card ID wins. Any
        /// entry beats null. Example: 10 days beats 3 days whatever the card IDs are.
        /// </summary>
        public bool IsUsePriorityHighThan(SellingCardChara other)
        {
            if (null == other) return true;

            if (this.sellPastDay_ != other.sellPastDay_)
            {
                return this.sellPastDay_ > other.sellPastDay_;
            }

            return this.cardId_ < other.cardId_;

        }
    }
}
