/*
 * Holds one user's session data: ids, login status, the preview and full user records, sorted
 * character and item lists, owned cards keyed by card type, and recovery print info. Server
 * results are loaded through setupHasCard and the list setters. The normalize methods rewrite
 * cards in place. The static credit helpers map a pass card type to a credit count and an
 * accounting log call, then pay or log through CommonContext's AMManager.
 */
namespace CardMaker.MAI {
	using System.Collections.Generic;
	using CardMaker.Common;
	using CardMaker.Common.AM;
	using CardMaker.Common.Sound;
	using CardMaker.MAI.MaiStudio;

	public class MAIUser
	{
		private long userId_ = 0L;
		private string dorbetorIdAuthKey_ = string.Empty;
		private string accessCode_ = string.Empty;
		private MAIUserPreview preview_ = new MAIUserPreview();
		private MAIUserData data_ = new MAIUserData();
		private System.DateTime playDate_= default(System.DateTime);
		private List<MAIUserCharacter> characters_ = new List<MAIUserCharacter>();
		private List<MAIUserItem> hasItemList_ = new List<MAIUserItem>();
		private Dictionary<CardTypeName.Table, MAIUserCard> hasCardDict_ = new Dictionary<CardTypeName.Table, MAIUserCard>();
		private MAIRecoveryPrintInfo recoveryInfo_ = new MAIRecoveryPrintInfo();

		public MAIUser() {
		}

		public long UserID {
			get { return userId_; }
			set { userId_ = value; }
		}

		public uint AimeID {
			get {
				// Keeps only the low 32 bits of the user id, e.g. 0x100000005 gives 5.
				return (uint) (userId_ & 0xFFFFFFFFu);
			}
		}

		public string DorbetorIdAuthKey {
			get { return dorbetorIdAuthKey_; }
			set { dorbetorIdAuthKey_ = value; }
		}

		public string AccessCode {
			get { return accessCode_; }
			set { accessCode_ = value; }
		}

		public MAIStatic.LoginStatus LoginStatus {
			get; set;
		}

		public MAIUserPreview Preview {
			get { return preview_; }
		}

		public MAIUserData Data {
			get { return data_; }
		}

		public Dictionary<CardTypeName.Table, MAIUserCard> HasCardDict {
			get { return hasCardDict_; }
		}

		public MAIRecoveryPrintInfo RecoveryPrintInfo {
			get { return recoveryInfo_; }
		}

		public bool IsLogined {
			get {
				return LoginStatus == MAIStatic.LoginStatus.Success;
			}
		}

		public System.DateTime PlayDate {
			get { return playDate_; }
			set { playDate_ = value; }
		}

		public List<MAIUserCharacter> Characters {
			get { return characters_; }
			// The assigned list itself is sorted in place by ascending character ID. A null list
			// is stored as is.
			set {
				characters_ = value;
				if (null != characters_) {
					characters_.Sort(compCharacterId);
				}
			}
		}

		public List<MAIUserItem> HasItemList {
			get { return hasItemList_; }
			// The assigned list is sorted in place by kind, then ID. getUserItem's binary search
			// depends on that order.
			set {
				hasItemList_ = value;
				if (null != hasItemList_) {
					hasItemList_.Sort(compItemId);
				}
			}
		}

		private void addHasItemList(MAIUserItem userItem) {
			if (null == userItem) {
				return;
			}
			HasItemList.Add(userItem);
			// Re-sorts after every add to keep the kind-then-ID order.
			HasItemList.Sort(compItemId);
		}

		public int Credit {
			get { return ContextBase<CommonContext>.Instance.AMManager.Credit.Count; }
		}

#region UpdateContext
		public void updatePlayDate() {
			this.playDate_ = NetPacketUtil.LocalNow;
		}
#endregion

#region UserCard
		public bool ExistsRecoveryPrint() {
			return RecoveryPrintInfo.existsRecoveryPrint();
		}

		public void setupHasCard(IEnumerable<UserCard> userCardList) {
			// Rebuilds the map from scratch. A null list leaves it empty, and if two cards share a
			// type, only the first is kept.
			hasCardDict_ = new Dictionary<CardTypeName.Table, MAIUserCard>();
			if (null != userCardList) {
				foreach (var nextUserCard in userCardList) {
					CardTypeName.Table type = (CardTypeName.Table) nextUserCard.cardTypeId;
					if (hasCardDict_.ContainsKey(type)) {
						continue;
					}
					hasCardDict_.Add(type, new MAIUserCard(nextUserCard));
				}
			}
		}

		public void normalizeHasUserCard() {
			var newHasCardDict_ = new Dictionary<CardTypeName.Table, MAIUserCard>();
			foreach (var kv in hasCardDict_) {
				// Normalization may change the card or drop it (null), so the type key is re-read
				// from the normalized card rather than the old key. If two cards normalize to one
				// type, the first one enumerated wins.
				var normalized = MAIDataManager.normalizeUserCard(kv.Value.UserCard);
				if (null == normalized) {
					continue;
				}
				var newUserCard = new MAIUserCard(normalized);
				CardTypeName.Table type = (CardTypeName.Table) newUserCard.UserCard.cardTypeId;
				if (newHasCardDict_.ContainsKey(type)) {
					continue;
				}
				newHasCardDict_.Add(type, newUserCard);
			}
			this.hasCardDict_ = newHasCardDict_;
		}

		public void normalizeRecoveryUserCard() {
			this.RecoveryPrintInfo.normalizeRecoveryUserCard();
		}

		public MAIUserCard getUserCard(int cardId) {
			return getUserCard(MAIStudioHelper.cardIdToType(cardId));
		}

		public MAIUserCard getUserCard(CardTypeName.Table cardType) {
			// Returns null when no card of that type is owned.
			if (!hasCardDict_.ContainsKey(cardType)) {
				return null;
			}
			return hasCardDict_[cardType];
		}

		public void setUserCard(int cardId, int charaIndex) {
			CardTypeName.Table cardType = MAIStudioHelper.cardIdToType(cardId);
			// Card ids that map to no card type are ignored. Otherwise any owned card of that type
			// is replaced by a fresh one flagged as new.
			if (CardTypeName.Table.None == cardType) {
				return;
			}
			MAIUserCard userCard = new MAIUserCard();
			userCard.setAsNewCard(cardId, charaIndex);
			hasCardDict_[cardType] = userCard;
		}

		/* Use a recovery card as an actual one. */
		public void setUserCard(MAIRecoveryCard recoveryCard) {
			if (null == recoveryCard || null == recoveryCard.UserCard) {
				return;
			}
			UserCard userCard = recoveryCard.UserCard;
			CardTypeName.Table cardType = (CardTypeName.Table) userCard.cardTypeId;
			// Overwrites whatever card is held for that type with a copy of the recovery card.
			hasCardDict_[cardType] = new MAIUserCard(userCard);
		}

		public bool isCardEffectRestNotice(int cardId) {
			return MAIUserCard.isCardEffectRestNotice(cardId, this.Preview.LastDataVersion);
		}

		public int getCardEffectRestDay(int cardId) {
			return MAIUserCard.getCardEffectRestDay(cardId, this.Preview.LastDataVersion);
		}
#endregion

		private MAIUserItem getUserItem(PacketDefine.ITEMKIND kind, int id) {
			// The comparator orders by kind, then ID, matching compItemId, so the search works on
			// HasItemList. A negative index means not found, and the method returns null.
			int index = Search.binarySearchIndex(HasItemList, id,
				(MAIUserItem userItem, int itemId) => {
					if (userItem.Kind != kind) {
						return (int) userItem.Kind - (int) kind;
					}
					return userItem.ID - itemId;
				});
			if (0 <= index) {
				return HasItemList[index];
			}
			return null;
		}

#region Credit
		public static bool isEnoughCredit(int count) {
			return ContextBase<CommonContext>.Instance.AMManager.Credit.isGameCostEnough(CardMaker.Common.AM.Credit.GameCost.Credit1, count);
		}

		public static bool consumeCredit(CardTypeName.Table cardType) {
			System.Action<int> logFunc;
			int count;
			// Only the four pass types give a log function and credit count. Other types, or a
			// negative count from getCredit, return false before any credit is touched.
			bool bRes = consumeCredit_sub(cardType, out logFunc, out count);
			if (!bRes) {
				return false;
			}
			var manager = ContextBase<CommonContext>.Instance.AMManager;
			bool ret = manager.Credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, count);
			if (ret) {
				// Used credits go into bookkeeping only when the payment succeeded.
				manager.Backup.Bookkeep.addUseCredit(CommonStatic.Game.Maimai, (uint) count);
			}
			return ret;
		}

		public static bool writeCreditLog(CardTypeName.Table cardType) {
			System.Action<int> logFunc;
			int count;
			bool bRes = consumeCredit_sub(cardType, out logFunc, out count);
			if (!bRes) {
				return false;
			}
			// Writes the accounting log for the card's credit count without paying any credit.
			logFunc(count);
			return true;
		}

		private static bool consumeCredit_sub(CardTypeName.Table cardType, out System.Action<int> logFunc, out int count) {
			logFunc = null;
			count = -1;
			var manager = ContextBase<CommonContext>.Instance.AMManager;
			switch (cardType) {
			case CardTypeName.Table.BronzePass: logFunc = manager.Accounting.logBronzeMai; break;
			case CardTypeName.Table.SilverPass: logFunc = manager.Accounting.logSilverMai; break;
			case CardTypeName.Table.GoldPass: logFunc = manager.Accounting.logGoldMai; break;
			case CardTypeName.Table.FreedomPass: logFunc = manager.Accounting.logFreedomMai; break;
			// Any card type other than the four passes leaves logFunc null, and the caller sees
			// false.
			default: logFunc = null; break;
			}
			if (null == logFunc) {
				return false;
			}

			count = MAIStudioHelper.getCredit(cardType);
			return 0 <= count;
		}
		public static void logPrintStart() {
			var manager = ContextBase<CommonContext>.Instance.AMManager;
			manager.Accounting.logPrintStart(0, 1);
		}
#endregion

		public void clear() {
			// Resets only the identity fields. Login status, preview, data, lists and cards are
			// kept.
			userId_ = 0L;
			dorbetorIdAuthKey_ = string.Empty;
			accessCode_ = string.Empty;
		}

		private static int compCharacterId(MAIUserCharacter x0, MAIUserCharacter x1) {
			return x0.ID - x1.ID;
		}

		private static int compItemId(MAIUserItem x0, MAIUserItem x1) {
			// Orders by item kind first, then by ID, both ascending.
			if (x0.Kind != x1.Kind) {
				return (int) x0.Kind - (int) x1.Kind;
			}
			return x0.ID - x1.ID;
		}
	}
}
