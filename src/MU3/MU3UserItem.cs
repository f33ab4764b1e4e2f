using System;
using System.Collections.Specialized;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;

namespace CardMaker.MU3 {
	/// <summary>
	/// One owned item (ticket, book, ...) mirrored from the server packet. A change of the stock and
	/// a record made here set flags, which send the item back in the upserts until clearFlags.
	/// </summary>
	public class MU3UserItem {
		public const Int32 Flag_Stock   = 1 << 2;
		public const Int32 Flag_Created = 1 << 6;

		private BitVector32 flags_ = new BitVector32();

		public void clearFlags() {
			flags_ = new BitVector32();
		}

		public Boolean IsChanged {
			get => !(0 == flags_.Data);
		}

		public Boolean IsCreated {
			get => flags_[Flag_Created];
		}

		public ItemType Type {
			get => type_;
		}
		private ItemType type_;

		public Int32 ID {
			get => itemId_;
		}
		private Int32 itemId_;

		public Int32 Stock {
			get => stock_;
		}
		private Int32 stock_;

		public Boolean IsValid {
			get => isValid_;
		}
		private Boolean isValid_;

		//============================================================
		public MU3UserItem(ItemType type) {
			type_ = type;
		}

		/// <summary>
		/// Items created here get Flag_Created.
		/// </summary>
		public MU3UserItem(ItemType type, Int32 id, Int32 count) {
			type_ = type;
			itemId_ = id;
			stock_ = count;
			isValid_ = true;
			// カードメーカで作成したデータは作成ビットを立てる
			flags_[Flag_Created] = true;
		}

		/// <summary>
		/// Stock never goes below 0.
		/// </summary>
		public void subtractStock(Int32 count) {
			stock_ = Math.Max(0, stock_ - count);
			flags_[Flag_Stock] = true;
		}

		/// <summary>
		/// Does not touch flags, so a loaded item is neither changed nor created.
		/// </summary>
		public void copyFrom(UserItem userItem) {
			type_     = (ItemType)userItem.itemKind;
			itemId_   = userItem.itemId;
			stock_    = userItem.stock;
			isValid_  = userItem.isValid;
		}

		public void copyTo(UserItem userItem) {
			userItem.itemKind = (Int32)type_;
			userItem.itemId   = itemId_;
			userItem.stock    = stock_;
			userItem.isValid  = isValid_;
		}
	}
}
