/*
 * Records the outcome of one gacha roll: the user and gacha card that came out in each slot, a
 * snapshot log of each card, pre-roll balances, and flags describing the kind of roll. setUserCard
 * fills a slot and its log together, setPrintCard marks logs for printing, and getNextPrintCard
 * walks those marks using NumReserved as the position to return. Per-slot arrays have a fixed
 * length of MU3Static.MaxGachaRollCount, and the scans read only the first NumCards slots. clear
 * resets the scalar state and the first-time-kaika ids before the next roll.
 */
using CardMaker.MU3.DataStudio;
using System.Collections.Specialized;
using System.Linq;

namespace CardMaker.MU3
{
    public class MU3GachaRollInfo
    {
        /// <summary>
        /// Snapshot of a user card taken when it is set into a slot. Because this is a struct,
        /// changing a copy returned by getCardLog leaves the stored log unchanged.
        /// </summary>
        public struct UserCardLog
        {
            public CardData cardData_;
            public int cardId_;
            public int prevOwnCount_;
            public int ownCount_;

            public const int Flag_Kaika = (1 << 0);
            public const int Flag_ChoKaika = (1 << 1);
            public const int Flag_EnableChoKaika = (1 << 2);
            public const int Flag_Print = (1 << 3);
            public const int Flag_Charge = (1 << 4);
            public const int Flag_FirstTimeKaika = (1 << 5);

            /// <summary>
            /// Six booleans packed into one BitVector32, each read and written through its own
            /// single-bit mask from the Flag_ constants. A new flag needs a bit that is not yet
            /// used.
            /// </summary>
            private BitVector32 flags_;

            /// <summary>
            /// Kaika states are copied from the card, while the print, charge and first-time flags
            /// start false.
            /// </summary>
            public UserCardLog(MU3UserCard userCard, int prevOwnCount)
            {
                cardData_ = userCard.CardData;
                cardId_ = userCard.ID;
                prevOwnCount_ = prevOwnCount;
                this.ownCount_ = userCard.LocalOwnCount;
                this.flags_ = new BitVector32(0);
                this.IsKaika = userCard.IsKaika;
                this.IsChoKaika = userCard.IsChoKaika;
                this.IsEnableChoKaika = userCard.IsEnableChoKaika;
                this.IsPrint = false;
                this.IsCharge = false;
                this.IsFirstTimeKaika = false;
            }

            public bool IsKaika
            {
                get { return (this.flags_[UserCardLog.Flag_Kaika]); }
                set { this.flags_[UserCardLog.Flag_Kaika] = value; }
            }

            public bool IsChoKaika
            {
                get { return (this.flags_[UserCardLog.Flag_ChoKaika]); }
                set { this.flags_[UserCardLog.Flag_ChoKaika] = value; }
            }

            public bool IsEnableChoKaika
            {
                get { return (this.flags_[UserCardLog.Flag_EnableChoKaika]); }
                set { this.flags_[UserCardLog.Flag_EnableChoKaika] = value; }
            }

            public bool IsPrint
            {
                get { return (this.flags_[UserCardLog.Flag_Print]); }
                set { this.flags_[UserCardLog.Flag_Print] = value; }
            }

            public bool IsCharge
            {
                get { return (this.flags_[UserCardLog.Flag_Charge]); }
                set { this.flags_[UserCardLog.Flag_Charge] = value; }
            }

            public bool IsFirstTimeKaika
            {
                get { return (this.flags_[UserCardLog.Flag_FirstTimeKaika]); }
                set { this.flags_[UserCardLog.Flag_FirstTimeKaika] = value; }
            }
        }

        private int gachaId_;
        private int numCards_;
        private int numPrints_;
        /// <summary>
        /// getNextPrintCard uses this as the zero-based rank, among print-marked logs, of the log
        /// to return.
        /// </summary>
        private int numReserved_;
        private long prevMoney_;
        private int prevAlmityJewel_;
        private int prevSelectPoints_;
        /// <summary>
        /// Held by reference as passed to setRawGachaCards, and set to null by clear.
        /// </summary>
        private GachaCard[] rawGachaCards_;
        /// <summary>
        /// These arrays are fixed at MaxGachaRollCount (11), so any index passed to the accessors must be 0 to 10.
        /// </summary>
        private MU3UserCard[] userCards_ = new MU3UserCard[MU3Static.MaxGachaRollCount];
        private MU3GachaCard[] gachaCards_ = new MU3GachaCard[MU3Static.MaxGachaRollCount];
        private UserCardLog[] cardLog_ = new UserCardLog[MU3Static.MaxGachaRollCount];
        /// <summary>
        /// Card ids by slot. Unset slots hold 0, and IsFirstTimeKaika also compares against those
        /// zeros.
        /// </summary>
        private int[] firstTimeKaikaCardID_ = new int[MU3Static.MaxGachaRollCount];

        public MU3GachaRollInfo()
        {
        }

        public int GachaId
        {
            get { return (gachaId_); }
            set { gachaId_ = value; }
        }

        public int NumCards
        {
            get { return (numCards_); }
            set { numCards_ = value; }
        }

        public int NumPrints
        {
            get { return (numPrints_); }
            set { numPrints_ = value; }
        }

        public int NumReserved
        {
            get { return (numReserved_); }
            set { numReserved_ = value; }
        }

        public long PrevMoney
        {
            get { return (prevMoney_); }
            set { prevMoney_ = value; }
        }

        public int PrevAlmityJewel
        {
            get { return (prevAlmityJewel_); }
            set { prevAlmityJewel_ = value; }
        }

        public int PrevSelectPoints
        {
            get { return (prevSelectPoints_); }
            set { prevSelectPoints_ = value; }
        }

        public bool Roll5SRBonus
        {
            get;
            set;
        }

        public bool FreeGacha
        {
            get;
            set;
        }

        public bool SSRBox
        {
            get;
            set;
        }

        public bool SelectPrint
        {
            get;
            set;
        }


        public GachaCard[] RawGachaCards
        {
            get { return (rawGachaCards_); }
        }

        /// <summary>
        /// Returns the live array. clear replaces it, so a reference taken before clear keeps the
        /// old ids.
        /// </summary>
        public int[] FirstTimeKaikaCardID
        {
            get { return firstTimeKaikaCardID_; }
        }

        public void SetFirstTimeKaikaCardID(int index, int id)
        {
            this.firstTimeKaikaCardID_[index] = id;
        }

        /// <summary>
        /// userCards_, gachaCards_ and cardLog_ are not reset here, so slots from an earlier roll
        /// remain until setUserCard or setGachaCard overwrites them.
        /// </summary>
        public void clear()
        {
            GachaId = 0;
            NumCards = 0;
            NumPrints = 0;
            NumReserved = 0;
            PrevMoney = 0;
            PrevAlmityJewel = 0;
            PrevSelectPoints = 0;
            Roll5SRBonus = false;
            FreeGacha = false;
            SSRBox = false;
            SelectPrint = false;
            rawGachaCards_ = null;
            this.firstTimeKaikaCardID_ = new int[MU3Static.MaxGachaRollCount];
        }

        public MU3UserCard getUserCard(int index)
        {
            return (userCards_[index]);
        }

        /// <summary>
        /// Card and log are written together, so the log captures the owned count and kaika state
        /// at this call. prevOwnCount comes from the caller.
        /// </summary>
        public void setUserCard(int index, MU3UserCard userCard, int prevOwnCount)
        {
            userCards_[index] = userCard;
            cardLog_[index] = new UserCardLog(userCard, prevOwnCount);
        }

        public MU3GachaCard getGachaCard(int index)
        {
            return (gachaCards_[index]);
        }

        public void setGachaCard(int index, MU3GachaCard gachaCard)
        {
            gachaCards_[index] = gachaCard;
        }

        public UserCardLog getCardLog(int index)
        {
            return (cardLog_[index]);
        }

        /// <summary>
        /// Returns the print-marked log, within the first numCards_ slots, whose rank among marked
        /// logs equals numReserved_. For example, marks at slots 1, 3 and 4 with numReserved_ 1
        /// give slot 3. If no log matches, it returns a default log with null cardData_ and all
        /// flags false.
        /// </summary>
        public UserCardLog getNextPrintCard()
        {
            int count = 0;
            for (int i = 0; (i < numCards_); i++)
            {
                if (cardLog_[i].IsPrint)
                {
                    if (count == numReserved_)
                    {
                        return (cardLog_[i]);
                    }
                    count++;
                }
            }
            return (new UserCardLog());
        }

        public void setPrintCard(int index, bool charge)
        {
            // Writes through the array element itself. Setting flags on a copy from getCardLog
            // would be lost.
            cardLog_[index].IsPrint = true;
            cardLog_[index].IsCharge = charge;
        }

        public RarityType getHighestRarity()
        {
            // Slot 0 is read even when numCards_ is 0, so at least one user card must be set.
            // Rarities compare by their enum order.
            RarityType rarity = userCards_[0].Rarity;
            for (int i = 1; (i < numCards_); i++)
            {
                if (rarity < userCards_[i].Rarity)
                {
                    rarity = userCards_[i].Rarity;
                }
            }
            return (rarity);
        }

        public void setRawGachaCards(GachaCard[] rawGachaCards)
        {
            this.rawGachaCards_ = rawGachaCards;
        }

        public bool IsFirstTimeKaika(int cardID)
        {
            // True if any slot holds cardID. Because unset slots hold 0, a cardID of 0 matches
            // while any slot is unset.
            return FirstTimeKaikaCardID.Any(x => cardID == x);
        }

        public bool IsCeiling
        {
            get;
            set;
        }

    }   // MU3GachaRollInfo
}
