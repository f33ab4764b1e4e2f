/*
 * Wraps one server card record with a "new" flag. Construction and Clone copy the inner record so
 * callers never share it, and getPacketUserCard hands out another copy. The static helpers turn
 * end dates into display strings and count the days left on a card whose version group matches the
 * user's.
 */
namespace CardMaker.MAI
{
	using System;
	using CardMaker.MAI.MaiStudio;
	using CardMaker.MAI.DB;
	using CardMaker.Common;
	using CardMaker.Common.Sound;

	public class MAIUserCard {
		private bool isNew_;
		private UserCard userCard_ = new UserCard();

		public MAIUserCard() {
		}

		public MAIUserCard(UserCard userCard) {
			if (null == userCard) {
				return;
			}
			// A null source leaves the default empty record in place.
			this.userCard_ = userCard.Clone();
		}

		public MAIUserCard Clone() {
			MAIUserCard userCard = (MAIUserCard) MemberwiseClone();
			// MemberwiseClone copies the flag, and the inner record is cloned separately so the
			// two wrappers do not share it.
			userCard.userCard_ = userCard.userCard_.Clone();
			return userCard;
		}

		public UserCard UserCard {
			get { return userCard_; }
		}

		public int ID {
			get { return userCard_.cardId; }
		}

		public string EndDate {
			get { return userCard_.endDate; }
		}

		public void setAsNewCard(int cardId, int charaIndex) {
			CardTypeName.Table type = MAIStudioHelper.cardIdToType(cardId);
			// Character and map ids are derived from the card id and character index. Dates are
			// blank until updateStartEnd sets them.
			int charaId = MAIStudioHelper.getCharaId(cardId, charaIndex);
			int mapId = MAIStudioHelper.charaIdToMapId(charaId);
			userCard_.cardId = cardId;
			userCard_.cardTypeId = (int) type;
			userCard_.charaId = charaId;
			userCard_.mapId = mapId;
			userCard_.startDate = string.Empty;
			userCard_.endDate = string.Empty;
			setNew();
		}

#region NewFlag
		private void setNew() {
			isNew_ = true;
		}

		public void clearNew() {
			isNew_ = false;
		}

		public bool IsNew {
			get { return isNew_; }
		}
#endregion

		public void updateStartEnd(string startDate, string endDate) {
			userCard_.startDate = startDate;
			userCard_.endDate = endDate;
		}

		public static string toDispEndDate(string endDateStr) {
			try {
				var date = System.DateTime.Parse(endDateStr);
				var endDate = new System.DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
				// The day ends at 07:00: an end time before 07:00 shows the previous day's date,
				// 07:00 or later shows its own date. Text that fails to parse gives "0000/00/00".
				if (7 > date.Hour) {
					endDate = endDate.AddDays(-1.0);
				}
				return endDate.ToString("yyyy/MM/dd");
			} catch {
				// fallthrough.
			}
			return "0000/00/00";
		}

		public static bool isCardEffectRestNotice(int cardId, CardMaker.Common.Version userVersion) {
			// True when three or more days remain by getCardEffectRestDay's count.
			return (3 <= getCardEffectRestDay(cardId, userVersion));
		}

		public static int getCardEffectRestDay(int cardId, CardMaker.Common.Version userVersion) {
			var userCard = MAIContext.Instance.User.getUserCard(cardId);
			if (null == userCard) {
				return 0;
			}
			var cardVersion = MAIStatic.getVersionVal(MAIStudioHelper.cardIdToVersionId(userCard.ID));
			// Returns 0 when the card is not owned, when its version group differs from the
			// user's, or when it has expired.
			if (!MAIContext.isSameVersionAsCardMaker(userVersion, cardVersion)) {
				return 0;
			}
			System.DateTime endDate = userCard.getEndDateTime();
			System.TimeSpan endTime = new TimeSpan(endDate.Ticks - NetPacketUtil.LocalNow.Ticks);
			if (endTime.Ticks < 0L) {
				// expired - error.
				return 0;
			}
			// Partial days round up. 2 days 5 hours left gives Days = 2, so 3, which triggers the
			// notice. 1 day 23 hours gives 2, which does not.
			return endTime.Days + 1;
		}

		public System.DateTime getEndDateTime() {
			try {
				return System.DateTime.Parse(this.EndDate);
			} catch {
				// An unparsable end date becomes MinValue, so getCardEffectRestDay treats the card
				// as expired.
				return System.DateTime.MinValue;
			}
		}

		public UserCard getPacketUserCard() {
			UserCard userCard = userCard_.Clone();
			return userCard;
		}
	}
}
