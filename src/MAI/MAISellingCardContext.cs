/*
 * Keeps the list of cards on sale and, for each card type, the characters those cards offer. set
 * rebuilds the list from game data and normalizeSellingCardId filters out invalid card IDs.
 * setupCharaListNewMark builds the per-type character arrays from the current list, so it must run
 * after those two to reflect them. getSellingCardCharaList returns an empty array for a type that
 * has no entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CardMaker.MAI;
using CardMaker.Common;
using MAiStudio = CardMaker.MAI.MaiStudio;

namespace CardMaker.MAI
{
    public class MAISellingCardContext
    {
        private List<MAISellingCard> sellingList_;

        private Dictionary<MAiStudio.CardTypeName.Table, SellingCardChara[]> sellingCharaDict_;

        public MAISellingCardContext()
        {
            this.sellingList_ = new List<MAISellingCard>();
            this.sellingCharaDict_ = new Dictionary<MAiStudio.CardTypeName.Table, SellingCardChara[]>();
        }

        public List<MAISellingCard> GetSellingCardAll()
        {
            return this.sellingList_;
        }

        public SellingCardChara[] getSellingCardCharaList(MAiStudio.CardTypeName.Table cardType)
        {
            if (!this.sellingCharaDict_.ContainsKey(cardType))
            {
                return new SellingCardChara[0];
            }

            return this.sellingCharaDict_[cardType];
        }

        public void set(GameSellingCard[] sellingCards)
        {
            this.sellingList_.Clear();
            // The list is cleared before the null check, so passing null leaves it empty.
            if (null == sellingCards) return;
            sellingList_.Capacity = sellingCards.Length;

            for (int i = 0; i < sellingCards.Length; ++i)
            {
                var card = sellingCards[i];
                if (null == card) continue;
                var sellingCard = new MAISellingCard(card);
                sellingList_.Add(sellingCard);
            }
        }

        // cardId が無効な値(MAIStudioHelper.isValidCardId()==false)の要素を削除する
        public void normalizeSellingCardId()
        {
            // Assigns a new list, so a reference obtained earlier from GetSellingCardAll still
            // holds the unfiltered cards.
            this.sellingList_ = this.sellingList_.Where(card => { return MAIStudioHelper.isValidCardId(card.ID); }).ToList();
        }

        public void setupCharaListNewMark()
        {
            // The arrays are rebuilt from scratch, so card types no longer in the list disappear.
            this.sellingCharaDict_.Clear();

            var now = NetPacketUtil.toLogDateTime(NetPacketUtil.LocalNow);

            var wSellingCharaDict = new Dictionary<MAiStudio.CardTypeName.Table, List<SellingCardChara>>();
            foreach (var sellingCard in this.sellingList_)
            {
                var cardType = MAIStudioHelper.cardIdToType(sellingCard.ID);
                if (!wSellingCharaDict.ContainsKey(cardType))
                {
                    wSellingCharaDict[cardType] = new List<SellingCardChara>();
                }

                var startDate = sellingCard.StartDate;
                // Only the start loses its time of day. Example: a start at 15:00 on day D and now
                // at 09:00 on D+1 gives 33 hours, so Days is 1.
                var startDayOnly = new DateTime(startDate.Year, startDate.Month, startDate.Day, 0, 0, 0);

                // 販売開始から経過した日数
                var sellPassedDay = (int)(now - startDayOnly).Days;

                // Creates one candidate per character index, from 0 to getCharaNum - 1.
                var charaNum = MAIStudioHelper.getCharaNum(sellingCard.ID);
                for (int charaIndex = 0; charaIndex < charaNum; ++charaIndex)
                {
                    var addCendidateChara = new SellingCardChara(sellingCard.ID, charaIndex, sellPassedDay);

                    // charaId の重複は優先度の高い方を残す

                    bool isFindSameEl = false;
                    bool nextShouldAdd = false;
                    int removeShouldIndex = -1;

                    // A list holds at most one entry per CharaId, so the first match decides: the
                    // candidate replaces it when IsUsePriorityHighThan is true and is dropped
                    // otherwise. Example: the same character in card 100 on sale 10 days and card
                    // 200 on sale 3 days keeps card 100.
                    for (var i = 0; i < wSellingCharaDict[cardType].Count; i++)
                    {
                        var wCharaEl = wSellingCharaDict[cardType][i];
                        if (wCharaEl.CharaId == addCendidateChara.CharaId)
                        {
                            isFindSameEl = true;

                            if (addCendidateChara.IsUsePriorityHighThan(wCharaEl))
                            {
                                removeShouldIndex = i;
                                nextShouldAdd = true;
                            }
                            else
                            {
                                removeShouldIndex = -1;
                                nextShouldAdd = false;
                            }

                            break;
                        }

                    }

                    // A CharaId not yet in the list is always added.
                    if (!isFindSameEl)
                    {
                        removeShouldIndex = -1;
                        nextShouldAdd = true;
                    }

                    if (removeShouldIndex >= 0)
                    {
                        wSellingCharaDict[cardType].RemoveAt(removeShouldIndex);
                    }

                    if (nextShouldAdd)
                    {
                        wSellingCharaDict[cardType].Add(addCendidateChara);
                    }

                }
            }

            // 経過日数、カードIDの順でソート
            foreach (var wCharaDict in wSellingCharaDict.Values)
            {
                // Sorts ascending by days since the sale started, then by card ID, then by pack
                // order, so the most recent sales come first.
                wCharaDict.Sort(compareSellingCardChara);
            }

            foreach (var wCharaDictPair in wSellingCharaDict)
            {
                this.sellingCharaDict_[wCharaDictPair.Key] = wCharaDictPair.Value.ToArray();
            }

        }

        /// <summary>
        /// Null entries sort before non-null ones.
        /// </summary>
        static int compareSellingCardChara(SellingCardChara chara0, SellingCardChara chara1)
        {
            if (chara0 == null || chara1 == null)
            {
                if (chara0 != null) return 1;
                if (chara1 != null) return -1;

                return 0; // いずれもnullならば同値
            }

            // 日付の昇順でソート
            if (chara0.SellPastDay != chara1.SellPastDay)
            {
                return chara0.SellPastDay < chara1.SellPastDay ? -1 : 1;
            }

            if (chara0.CardId != chara1.CardId)
            {
                return chara0.CardId < chara1.CardId ? -1 : 1;
            }

            return chara0.CharaPackOrder < chara1.CharaPackOrder
                ? -1
                : 1;
        }
    }

}
