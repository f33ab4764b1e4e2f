/*
 * Holds the list of recovery cards built from print details. setRecoveryCard replaces the list,
 * normalizeRecoveryUserCard then drops entries whose user card is missing or has an unknown card
 * type, and readers use CardList or getCardByIndex, which returns null outside the range.
 */
using MAiStudio = CardMaker.MAI.MaiStudio;

namespace CardMaker.MAI
{
    public class MAIRecoveryPrintInfo
    {
        public MAIRecoveryPrintInfo()
        {

        }

        // リカバリのユーザーカードリスト
        // 壊れたユーザーカードは前もって排除しておく e.g. MAIRecoveryPrintInfo.normalizeRecoveryUserCard()
        private MAIRecoveryCard[] cardList_ = new MAIRecoveryCard[0];

        public MAIRecoveryCard[] CardList
        {
            get
            {
                return cardList_;
            }
        }

        public bool existsRecoveryPrint()
        {
            return cardList_.Length >= 1;
        }

        public MAIRecoveryCard getCardByIndex(int index)
        {
            if (index < 0 || cardList_.Length <= index)
            {
                return null;
            }

            return cardList_[index];
        }

        public void setRecoveryCard(int length, UserPrintDetail[] userPrintDetailList)
        {

            // A non-positive length or a null array gives an empty list rather than null, so
            // CardList is never null.
            if (length <= 0 || userPrintDetailList == null)
            {
                this.cardList_ = new MAIRecoveryCard[0];
                return;
            }

            int setLength = length;
            // length is clamped to the array size; for example, length 5 with 3 details creates 3
            // cards.
            if (setLength > userPrintDetailList.Length)
            {
                setLength = userPrintDetailList.Length;
            }

            // データ生成
            this.cardList_ = new MAIRecoveryCard[setLength];
            for (int i = 0; i < setLength; ++i)
            {
                var recoveryCard = new MAIRecoveryCard();
                recoveryCard.userPrintDetail = userPrintDetailList[i];
                this.cardList_[i] = recoveryCard;
            }
        }

        // 歯抜けを排除したユーザーカードのリストに更新
        public void normalizeRecoveryUserCard()
        {
            // 有効なユーザーカードのみをリストに詰める
            var newList = new System.Collections.Generic.List<MAIRecoveryCard>();
            for(int i = 0; i < this.cardList_.Length; ++i)
            {
                // normalizeUserCard returns null for a missing user card or an unknown card type,
                // which removes the entry. It needs a loaded MAIDataManager.
                var targetUserCard = MAIDataManager.normalizeUserCard(this.cardList_[i].UserCard);
                if(targetUserCard == null)
                {
                    continue;
                }

                // The stored user card is replaced by the clone that normalizeUserCard returned.
                this.cardList_[i].userPrintDetail.userCard = targetUserCard;
                newList.Add(this.cardList_[i]);
            }

            // 新しい配列に
            this.cardList_ = newList.ToArray();
        }
    }
}
