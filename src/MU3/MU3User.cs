/*
 * Holds one player's session state for the card maker: profile data, play date, and lists of
 * cards, characters, gacha records and items, plus the schools, gacha tickets and books derived
 * from them. After loading, the lists are sorted by ID so that lookups can use
 * Search.binarySearchIndex with the matching comp* comparers. Getters called with create: true
 * append an entry and re-sort. Items load in three steps: beginAddItems, then addItems, then
 * endAddItems, which sorts and rebuilds the ticket and book lists. Credit methods pay through the
 * shared AMManager and write bookkeeping and accounting entries only when the payment succeeds.
 */
using System;
using System.Collections.Generic;

using CardMaker.Common;
using CardMaker.Common.AM;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
	public class MU3User
	{
		/// <summary>
		/// Search key used to find gacha tickets by gacha ID (X0) and shot count (X1).
		/// </summary>
		public struct Pair<T0, T1>
		{
			public T0 X0 { get; set; }
			public T1 X1 { get; set; }

			public Pair(T0 x0, T1 x1)
			{
				X0 = x0;
				X1 = x1;
			}
		}
		/// <summary>
		/// Search key for items_, compared by compUserItem in the same type-then-ID order that
		/// compItemId sorts by.
		/// </summary>
		public struct ItemID
		{
			public ItemType type_;
			public int id_;
			public ItemID(ItemType type, int id)
			{
				type_ = type;
				id_ = id;
			}
		}

		private MU3UserData data_ = new MU3UserData();

		/// <summary>
		/// Stays at the default DateTime until updatePlayDate is called.
		/// </summary>
		DateTime playDate_ = new DateTime();

		private int cardListSortType_;
		private int cardListSortOrder_;

		private List<MU3UserCard> cards_ = new List<MU3UserCard>();
		private List<MU3UserCharacter> characters_ = new List<MU3UserCharacter>();
		/// <summary>
		/// Distinct schools of the owned cards, kept ascending by id; the Cards setter rebuilds it
		/// and getCard extends it, both through addSchool.
		/// </summary>
		private List<StringID> schools_ = new List<StringID>(64);

		private List<MU3UserGacha> userGacha_ = new List<MU3UserGacha>();
		private List<MU3UserItem> items_ = new List<MU3UserItem>();

		/// <summary>
		/// isSupply_ is fixed in the constructor: true only when length is above zero, so length 3
		/// gives true and 0 or -1 gives false; changing length_ later does not update it.
		/// </summary>
		public struct Supply
		{
			public int supplyId_;
			public int length_;
			public int[] supplyCardList_ { get; set; }
			public readonly bool isSupply_;
			public Supply(int supplyId, int length, int[] supplyCardList)
			{
				length_ = length;
				supplyId_ = supplyId;
				supplyCardList_ = supplyCardList;
				isSupply_ = length_ > 0 ? true : false;
			}
		}
		public struct Book
		{
			public MU3UserItem item_;
			public BookData data_;
		}
		public struct GachaTicket
		{
			public MU3UserItem item_;
			public GachaTicketData data_;
		}
		/// <summary>
		/// gachaTickets_ and books_ are rebuilt only by endAddItems, so items created later through
		/// getItem do not appear in them.
		/// </summary>
		private List<GachaTicket> gachaTickets_ = new List<GachaTicket>();
		private List<Book> books_ = new List<Book>();
		private MU3GachaRollInfo gachaRollInfo_ = new MU3GachaRollInfo();

		public enum PayType
		{
			Print = 0,
			Gacha = 1,
		}

		public MU3User()
		{
		}

		public MU3Static.LoginStatus LoginStatus { get; set; }

		public MU3UserData Data
		{
			get { return data_; }
		}

		public CardMaker.Common.Version CardMakerVersion
		{
			get { return data_.CompatibleCardMakerVersion; }
		}

		public bool IsLogined
		{
			get { return LoginStatus == MU3Static.LoginStatus.Success; }
		}

		/// <summary>
		/// プレー更新日
		/// UTC+0
		/// </summary>
		public DateTime PlayDate
		{
			get { return playDate_; }
		}

		/// <summary>
		/// プレー更新日
		/// LogDate
		/// UTC+9(+0)
		/// </summary>
		public DateTime PlayLogDate
		{
			get { return NetPacketUtil.toLogDateTime(PlayDate); }
		}

		public string PlayLogDateString
		{
			get { return NetPacketUtil.toLogDateString(PlayDate); }
		}

		public void updatePlayDate()
		{
			playDate_ = NetPacketUtil.LocalNow;
		}

		public long UserID
		{
			get { return data_.UserID; }
			set { data_.UserID = value; }
		}

		public uint AimeID
		{
			// Keeps the low 32 bits of UserID; 0x100000005 gives 5.
			get { return (uint)(data_.UserID & 0xFFFFFFFF); }
		}

		public string AccessCode
		{
			get { return data_.AccessCode; }
			set { data_.AccessCode = value; }
		}

		/// <summary>
		/// Each comparer returns a signed difference, and each must match the order its list is
		/// sorted in, because the binary searches depend on that order.
		/// </summary>
		public static int compSchool(StringID x0, StringID x1)
		{
			return x0.GetID() - x1.GetID();
		}
		public static int compCardId(MU3UserCard x0, MU3UserCard x1)
		{
			return x0.ID - x1.ID;
		}
		public static int compCharacterId(MU3UserCharacter x0, MU3UserCharacter x1)
		{
			return x0.ID - x1.ID;
		}
		public static int compGachaId(MU3UserGacha x0, MU3UserGacha x1)
		{
			return x0.ID - x1.ID;
		}
		public static int compItemId(MU3UserItem x0, MU3UserItem x1)
		{
			// Orders by type first, so all items of one type sit together, ordered by ID within
			// the type.
			return x0.Type != x1.Type ? (int)(x0.Type - x1.Type) : x0.ID - x1.ID;
		}
		public static int compGachaTicket(GachaTicket x0, GachaTicket x1)
		{
			// Orders by gacha ID, then by shot count; compGachaTicketGachaId compares the gacha ID
			// only, so a search with it matches a ticket of any shot count.
			return x0.data_.GachaName.GetID() != x1.data_.GachaName.GetID() ? x0.data_.GachaName.GetID() - x1.data_.GachaName.GetID() : x0.data_.GachaShotCount - x1.data_.GachaShotCount;
		}
		public static int compGachaTicketGachaId(GachaTicket x0, int gachaId)
		{
			return x0.data_.GachaName.GetID() - gachaId;
		}
		public static int compGachaTicket(GachaTicket x0, Pair<int, int> x1)
		{
			return x0.data_.GachaName.GetID() != x1.X0 ? x0.data_.GachaName.GetID() - x1.X0 : x0.data_.GachaShotCount - x1.X1;
		}
		public static int compBook(Book x0, Book x1)
		{
			return x0.data_.GetID() - x1.data_.GetID();
		}
		public static int compUserItem(MU3UserItem x, ItemID itemId)
		{
			return x.Type != itemId.type_ ? (int)(x.Type - itemId.type_) : x.ID - itemId.id_;
		}

		public List<MU3UserCard> Cards
		{
			get { return cards_; }
			set
			{
				// A null value clears the current lists in place; any other list is adopted as it
				// is, sorted in place, and the schools are rebuilt from it.
				if (value == null)
				{
					cards_.Clear();
					schools_.Clear();
				}
				else
				{
					cards_ = value;
					cards_.Sort(compCardId);
					schools_.Clear();
					for (int i = 0; i < cards_.Count; ++i)
					{
						StringID school = cards_[i].School;
						addSchool(school);
					}
				}
			}
		}
		public List<MU3UserCharacter> Characters
		{
			get { return characters_; }
			set
			{
				// Same pattern as Cards: null clears the list, otherwise the caller's list is
				// adopted and sorted in place.
				if (value == null)
				{
					characters_.Clear();
				}
				else
				{
					characters_ = value;
					characters_.Sort(compCharacterId);
				}
			}
		}
		public List<MU3UserGacha> UserGachaList
		{
			get { return userGacha_; }
			set
			{
				if (value == null)
				{
					userGacha_.Clear();
				}
				else
				{
					userGacha_ = value;
					userGacha_.Sort(compGachaId);
				}
			}
		}
		public List<MU3UserItem> Items
		{
			get { return items_; }
		}

		#region Item

		/// <summary>
		/// Must be called before addItems, because addItems only appends and would otherwise add to
		/// the previous contents.
		/// </summary>
		public void beginAddItems()
		{
			items_.Clear();
		}

		public void addItems(List<MU3UserItem> items)
		{
			items_.AddRange(items);
		}

		/// <summary>
		/// Unknown ticket or book IDs, where the data manager returns null, are skipped, so
		/// gachaTickets_ and books_ can hold fewer entries than items_ has of those types.
		/// </summary>
		public void endAddItems()
		{
			items_.Sort(compItemId);

			MU3DataManager dataManager = CommonContext.Instance.MU3DataManager;

			gachaTickets_.Clear();
			for (int i = 0; i < items_.Count; ++i)
			{
				if (items_[i].Type != ItemType.GachaTicket) continue;
				GachaTicketData item = dataManager.getGachaTicket(items_[i].ID);
				if (item == null) continue;
				GachaTicket t = new GachaTicket();
				t.item_ = items_[i];
				t.data_ = item;
				gachaTickets_.Add(t);
			}
			gachaTickets_.Sort(compGachaTicket);

			books_.Clear();
			for (int i = 0; i < items_.Count; ++i)
			{
				if (items_[i].Type != ItemType.BookItem) continue;
				BookData item = dataManager.getBook(items_[i].ID);
				if (item == null) continue;
				Book t = new Book();
				t.item_ = items_[i];
				t.data_ = item;
				books_.Add(t);
			}
			books_.Sort(compBook);
		}

		public bool findGachaTicket(int gachaId)
		{
			// Matches a ticket of any shot count for the gacha.
			return 0 <= Search.binarySearchIndex(gachaTickets_, gachaId, compGachaTicketGachaId);
		}

		public bool findGachaTicket(out GachaTicket gachaTicket, int gachaId)
		{
			int index = Search.binarySearchIndex(gachaTickets_, gachaId, compGachaTicketGachaId);
			// On a miss the out value is a default struct whose item_ and data_ are null.
			gachaTicket = (0 <= index) ? gachaTickets_[index] : new GachaTicket();
			return 0 <= index;
		}

		public bool findGachaTicket(int gachaId, int rollCount)
		{
			return 0 <= Search.binarySearchIndex(gachaTickets_, new Pair<int, int>(gachaId, rollCount), compGachaTicket);
		}

		public bool findGachaTicket(out GachaTicket gachaTicket, int gachaId, int rollCount)
		{
			int index = Search.binarySearchIndex(gachaTickets_, new Pair<int, int>(gachaId, rollCount), compGachaTicket);
			gachaTicket = (0 <= index) ? gachaTickets_[index] : new GachaTicket();
			return 0 <= index;
		}

		/// <summary>
		/// A linear scan is used because books_ is sorted by book ID, not by type; the first match
		/// in ID order is returned.
		/// </summary>
		public bool findBook(out Book book, BookType type)
		{
			for (int i = 0; i < books_.Count; ++i)
			{
				if (type == books_[i].data_.Type)
				{
					book = books_[i];
					return true;
				}
			}
			book = new Book();
			return false;
		}

		#endregion

		public List<StringID> Schools
		{
			get { return schools_; }
		}

		public int findSchool(int schoolId)
		{
			// Returns the index, or a negative value when the school is absent; this relies on
			// schools_ being ascending by id.
			return Search.binarySearchIndex(schools_, schoolId, (s, id) => s.id - id);
		}

		public MU3UserCard getCard(int id, bool create = false)
		{
			int index = Search.binarySearchIndex(cards_, id, (card, cardId) => card.ID - cardId);
			if (0 <= index)
			{
				// Even when the card already exists, create makes sure that its character entry
				// exists too.
				if (create && cards_[index].CharaData != null)
				{
					getCharacter(cards_[index].CharaData.GetID(), create: true);
				}
				return cards_[index];
			}
			else
			{
				if (create)
				{
					// A new card is appended and the list re-sorted, then its school is registered
					// and its character is created if it has one.
					MU3UserCard card = new MU3UserCard(id);
					cards_.Add(card);
					cards_.Sort(compCardId);
					addSchool(card.School);
					if (card.CharaData != null)
					{
						getCharacter(card.CharaData.GetID(), create: true);
					}
					return card;
				}
				return null;
			}
		}

		public MU3UserCharacter getCharacter(int id, bool create = false)
		{
			int index = Search.binarySearchIndex(characters_, id, (charater, charaterId) => charater.ID - charaterId);
			if (0 <= index)
			{
				return characters_[index];
			}
			else
			{
				if (create)
				{
					// Appending and then re-sorting keeps characters_ ordered for later binary
					// searches.
					MU3UserCharacter charater = new MU3UserCharacter(id);
					characters_.Add(charater);
					characters_.Sort(compCharacterId);
					return charater;
				}
				return null;
			}
		}

		public MU3UserGacha getUserGacha(int gachaId, bool create = false)
		{
			int index = Search.binarySearchIndex(userGacha_, gachaId, (userGacha, id) => userGacha.ID - id);
			if (0 <= index)
			{
				return userGacha_[index];
			}
			else
			{
				if (create)
				{
					// Created on demand so that callers can record gacha progress for a gacha that
					// has no entry yet.
					MU3UserGacha gacha = new MU3UserGacha(gachaId);
					userGacha_.Add(gacha);
					userGacha_.Sort(compGachaId);
					return gacha;
				}
				return null;
			}
		}

		public MU3UserItem getItem(ItemType type, int itemId, bool create = false)
		{
			MU3UserItem item = null;

			int index = Search.binarySearchIndex(items_, new ItemID(type, itemId), compUserItem);
			if (0 <= index)
			{
				item = items_[index];
			}
			else if (create)
			{
				// A new item is built with a third argument of 0 and sorted into items_; the
				// ticket and book lists are left unchanged.
				item = new MU3UserItem(type, itemId, 0);
				items_.Add(item);
				items_.Sort(compItemId);
			}

			return item;
		}

		/// <summary>
		/// 印刷可能なカードを持っているかどうか
		/// </summary>
		public bool HasPrintableCard
		{
			get
			{
				for (int i = 0; i < cards_.Count; ++i)
				{
					if (cards_[i].IsPrintable) return true;
				}
				return false;
			}
		}

		public int Credit
		{
			get { return ContextBase<CommonContext>.Instance.AMManager.Credit.Count; }
		}

		public bool isEnoughCredit(int count)
		{
			// Checks against the Credit1 game cost for the given count.
			return ContextBase<CommonContext>.Instance.AMManager.Credit.isGameCostEnough(CardMaker.Common.AM.Credit.GameCost.Credit1, count);
		}

		public bool consumeCredit(int count, PayType type)
		{
			const CommonStatic.Game game = CommonStatic.Game.Ongeki;

			AMManager am = ContextBase<CommonContext>.Instance.AMManager;
			// Bookkeeping and accounting run only after a successful payment, so a failed payment
			// leaves no log entries.
			bool paid = am.Credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, count);
			if (paid)
			{
				am.Backup.Bookkeep.addUseCredit(game, (uint)count);
				switch (type)
				{
					case PayType.Print: am.Accounting.logPrint(count); break;
					// Gacha and any other PayType value fall through to the gacha accounting log.
					case PayType.Gacha:
					default: am.Accounting.logGacha(count); break;
				}
			}

			return paid;
		}

		/// <summary>
		/// ホログラムを印刷開始した。ただし、印刷出来たかどうかは不明。
		/// 
		/// ここに地味に潜んでいる問題なのだが、実行されたかどうかは印刷シーンに行く前にわかる。
		/// しかし、印刷に成功/失敗したかどうかは保証されない。
		/// 印刷が成功したかどうかは、印刷シーンに居る時でもアプリケーションから保証されていない。
		/// 成功を check 出来るのは印刷シーンが終わった後
		/// </summary>
		public bool consumeCreditHolo(int count, int licenseId)
		{
			const CommonStatic.Game game = CommonStatic.Game.Ongeki;

			AMManager am = ContextBase<CommonContext>.Instance.AMManager;
			bool paid = am.Credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, count);
			if (paid)
			{
				am.Backup.Bookkeep.addUseCredit(game, (uint)count);
				// Logs the hologram print for the license with the paid count and a fixed 1.
				am.Accounting.logPrintHolo(licenseId, count, 1);
			}

			return paid;
		}

		public void logPrintStart(int licenseId)
		{
			AMManager am = ContextBase<CommonContext>.Instance.AMManager;
			am.Accounting.logPrintStart(licenseId, 1);
		}

		public void logPrintRefund(int count)
		{
			AMManager am = ContextBase<CommonContext>.Instance.AMManager;
			am.Accounting.logPrintRefund(count);
		}

		public void logEcoBonus(bool charge, int count, uint backupCount, bool isSupply = false)
		{
			const CommonStatic.Game game = CommonStatic.Game.Ongeki;

			AMManager am = ContextBase<CommonContext>.Instance.AMManager;
			// For supply, one accounting entry is written per backupCount, so 3 gives three
			// logEcoBonus calls and 0 gives none; otherwise exactly one is written.
			if (isSupply)
			{
				for (int i = 0; i < backupCount; ++i)
				{
					am.Accounting.logEcoBonus(charge, count);
				}
			}
			else
			{
				am.Accounting.logEcoBonus(charge, count);
			}
			// Bookkeeping always receives the full backupCount, whichever branch ran.
			am.Backup.Bookkeep.addEcoBonusNum(game, backupCount, charge, isSupply);
		}

		public MU3GachaRollInfo GachaRollInfo
		{
			get { return gachaRollInfo_; }
		}

		/// <summary>
		/// Starts at -1 until a filter is set.
		/// </summary>
		private int cardListFilter_ = -1;
		public int CardListFilter
		{
			get { return cardListFilter_; }
			set { cardListFilter_ = value; }
		}

		public int CardListSortType
		{
			get { return cardListSortType_; }
			set { cardListSortType_ = value; }
		}

		public int CardListSortOrder
		{
			get { return cardListSortOrder_; }
			set { cardListSortOrder_ = value; }
		}

		public Supply SupplyData
		{
			get; set;
		}

		/// <summary>
		/// Duplicates are ignored; otherwise the school is appended and swapped left until ordered:
		/// ids [2,5,9] with 4 added go from [2,5,9,4] to [2,5,4,9] to [2,4,5,9], and the loop stops
		/// because 2 &lt;= 4.
		/// </summary>
		private void addSchool(StringID school)
		{
			if (0 <= Search.binarySearchIndex(schools_, school, compSchool))
			{
				return;
			}

			schools_.Add(school);
			for (int i = schools_.Count - 1; 0 < i; --i)
			{
				if (schools_[i - 1].id <= schools_[i].id) break;
				StringID t = schools_[i];
				schools_[i] = schools_[i - 1];
				schools_[i - 1] = t;
			}
		}
	}
}
