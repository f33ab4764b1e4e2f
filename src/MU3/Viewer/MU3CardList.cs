/*
 * Builds a list of cards, each paired with its character data, sorts it, and then splits it into
 * runs of cards that share a school. Cards whose character lookup returns null are dropped. One
 * comparison both orders the list and drives the binary searches that find a card's index or step
 * to the previous or next card, wrapping at either end. Those lookups depend on the list keeping
 * the order that create gives it.
 */
using System.Collections.Generic;
using Delegate = System.Delegate;
using System;
using CardMaker.MU3.DataStudio;
using CardMaker.MU3;
using CardMaker.Common;

namespace CardMaker.MU3.Viewer {
    public class MU3CardList {
        public struct Card {
            public CardData cardData_;
            public CharaData charaData_;
        }

        /// <summary>
        /// Marks one school's run of cards in the sorted list: start_ is the first index of the run
        /// and size_ is how many cards it holds.
        /// </summary>
        public struct School {
            public StringID id_;
            public int start_;
            public int size_;
        }

        List<Card> cards_ = new List<Card>(256);
        List<School> schools_ = new List<School>(8);

        public MU3CardList() { }

        public static MU3CardList create(MU3DataManager dataManager) {
            var dst = new MU3CardList();
            
            var c0 = dst.cards_;
            {
                var iterator = dataManager.getCardEnumerator();
                while (iterator.MoveNext()) {
                    var cardData = iterator.Current.Value;
                    var charaData = dataManager.getChara(cardData.CharaID.id);
                    if (charaData == null) {
                        continue;
                    }
                    var card = new Card();
                    card.cardData_ = cardData;
                    card.charaData_ = charaData;
                    c0.Add(card);
                }
            }
            // Sorting by school first puts each school's cards next to each other, which the
            // grouping loop below relies on.
            c0.Sort(compare);

            var c1 = dst.schools_;

            {
                int start = 0;
                int i = 1;
                for (; i < c0.Count; ++i) {
                    // A school change between i-1 and i closes the run that began at start. For
                    // example, schools A,A,B give {A,0,2} here and {B,2,1} after the loop.
                    if (c0[i - 1].cardData_.School.GetID() != c0[i].cardData_.School.GetID()) {
                        var school = new School();
                        school.id_ = c0[i - 1].cardData_.School;
                        school.start_ = start;
                        school.size_ = i - start;
                        c1.Add(school);
                        start = i;
                    }
                }
                // The loop never closes the last run, so it is added here; an empty list gives no
                // schools.
                if (0 < c0.Count) {
                    var school = new School();
                    school.id_ = c0[c0.Count - 1].cardData_.School;
                    school.start_ = start;
                    school.size_ = c0.Count - start;
                    c1.Add(school);
                }
            }
            return dst;
        }
        public List<Card> Cards { get { return cards_; } }
        public List<School> Schools { get { return schools_; } }

        public bool getPrevCard(out Card next, Card prev) {
            next = prev;
            if (cards_.Count <= 0) {
                return false;
            }
            // A negative index means prev was not found, and next keeps the value of prev.
            int index = Search.binarySearchIndex(cards_, prev, compare);
            if (index < 0) {
                return false;
            }
            --index;
            // Stepping back from index 0 wraps to the last card.
            if (index < 0) {
                index = cards_.Count - 1;
            }
            next = cards_[index];
            return true;
        }
        public bool getNextCard(out Card next, Card prev) {
            next = prev;
            if (cards_.Count <= 0) {
                return false;
            }
            int index = Search.binarySearchIndex(cards_, prev, compare);
            if (index < 0) {
                return false;
            }
            ++index;
            // Stepping past the last card wraps to index 0.
            if (cards_.Count <= index) {
                index = 0;
            }
            next = cards_[index];
            return true;
        }
        public int findIndex(Card card) {
            return Search.binarySearchIndex(cards_, card, compare);
        }

        /// <summary>
        /// Orders cards by school id, then character id, then card id, and returns the difference
        /// of the first pair that differs.
        /// </summary>
        static int compare(Card x0, Card x1) {
            if (x0.cardData_.School.id != x1.cardData_.School.id) {
                return x0.cardData_.School.id - x1.cardData_.School.id;
            }
            if (x0.cardData_.CharaID.GetID() != x1.cardData_.CharaID.GetID()) {
                return x0.cardData_.CharaID.GetID() - x1.cardData_.CharaID.GetID();
            }
            return x0.cardData_.GetID() - x1.cardData_.GetID();
        }

    }
}
