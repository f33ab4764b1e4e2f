/*
 * Holds one user's character record, which copyFrom loads from a UserCharacter and copyTo writes
 * back. The play and intimacy fields pass through unchanged, except that the intimacy date is
 * converted between DateTime and its string form. The id constructor marks a record made locally
 * by setting Flag_Created, which also makes IsChanged true until clearFlags.
 */
using System;
using System.Collections.Specialized;
using CardMaker.Common;

namespace CardMaker.MU3 {
	public class MU3UserCharacter {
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

		public Int32 ID {
			get => characterId_;
		}
		private Int32 characterId_;

		private Int32 playCount_;
		private Int32 intimateLevel_;
		private Int32 intimateCount_;
		private Int32 intimateCountRewarded_;
		private DateTime intimateCountDate_;

		private Boolean isNew_;

		//============================================================
		public MU3UserCharacter() {
		}

		/// <summary>
		/// Sets only the id, isNew_ and the intimacy date; the counts stay zero.
		/// </summary>
		public MU3UserCharacter(Int32 id) {
			characterId_ = id;
			isNew_ = true;
			// カードメーカで作成したデータは作成ビットを立てる
			flags_[Flag_Created] = true;
			intimateCountDate_ = NetPacketUtil.LocalNow;
		}

		/// <summary>
		/// Overwrites only the data fields; flags_ keeps its bits, so a record built by the id
		/// constructor and then loaded still reports IsCreated.
		/// </summary>
		public void copyFrom(UserCharacter userCharacter) {
			characterId_          = userCharacter.characterId;
			playCount_            = userCharacter.playCount;
			intimateLevel_        = userCharacter.intimateLevel;
			intimateCount_        = userCharacter.intimateCount;
			intimateCountRewarded_ = userCharacter.intimateCountRewarded;
			intimateCountDate_    = NetPacketUtil.toDateTime(userCharacter.intimateCountDate);
			isNew_                = userCharacter.isNew;
		}

		public void copyTo(UserCharacter userCharacter) {
			userCharacter.characterId           = characterId_;
			userCharacter.playCount             = playCount_;
			userCharacter.intimateLevel         = intimateLevel_;
			userCharacter.intimateCount         = intimateCount_;
			userCharacter.intimateCountRewarded = intimateCountRewarded_;
			userCharacter.intimateCountDate     = NetPacketUtil.toString(intimateCountDate_);
			userCharacter.isNew                 = isNew_;
		}
	}
}
