/*
 * Wraps one recovery print detail and exposes its user card and card type. UserCard is null when
 * there is no print detail, and CardType then falls back to 0.
 */
using MAiStudio = CardMaker.MAI.MaiStudio;

namespace CardMaker.MAI
{
    // リカバリのユーザーカードを格納
    public class MAIRecoveryCard
    {
        public UserPrintDetail userPrintDetail;

        public MAIRecoveryCard()
        {

        }

        public MAiStudio.CardTypeName.Table CardType
        {
            get
            {
                return (MAiStudio.CardTypeName.Table)(this.UserCard != null ? this.UserCard.cardTypeId : 0);
            }
        }

        public UserCard UserCard
        {
            get
            {
                return this.userPrintDetail != null ? this.userPrintDetail.userCard : null;
            }
        }
    }
}
