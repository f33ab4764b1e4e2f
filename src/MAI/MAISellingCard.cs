/*
 * Wraps the result of GameSellingCard.Clone and exposes its card ID and sale period. The dates are
 * parsed from strings on every access, and DateTime.Parse throws on a malformed value.
 */
using System;
using CardMaker.Common;
using CardMaker.MAI.MaiStudio;

namespace CardMaker.MAI
{
    public class MAISellingCard
    {
        MAISellingCard()
        {
            gameSellingCard_ = new GameSellingCard();
        }

        public MAISellingCard(GameSellingCard gameSellingCard)
        {
            // A null argument keeps the field's default GameSellingCard.
            if (null == gameSellingCard) return;
            gameSellingCard_ = gameSellingCard.Clone();
        }

        public MAISellingCard Clone() {
            return new MAISellingCard(this.gameSellingCard_);
        }

        public int ID
        {
            get { return gameSellingCard_.cardId; }
        }

        public DateTime StartDate
        {
            get { return DateTime.Parse(gameSellingCard_.startDate); }
        }

        public DateTime EndDate
        {
            get { return DateTime.Parse(gameSellingCard_.endDate); }
        }

        private GameSellingCard gameSellingCard_ = new GameSellingCard();
    }
}
