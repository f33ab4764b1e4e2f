/*
 * Holds one user's card record. It keeps the server-side counts and dates, which copyFrom loads or
 * the id constructor sets up, and a parallel set of local counts that copyFrom seeds from them.
 * resetData looks up CardData and CharaData for the card id. updateAwakeNo and updateStatus then
 * derive the art state, power, max level and max power from those records, so each path that
 * changes the id or the dates reruns all three in that order. Each server-side change sets a bit
 * in flags_, which IsChanged and the InThisTime properties read until clearFlags, and copyTo
 * writes the server-side fields back out.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using UnityEngine;
using Utility = CardMaker.Common.Utility;

namespace CardMaker.MU3 {
	public class MU3UserCard {
		/// <summary>
		/// Each mask is a single distinct bit, so BitVector32's mask indexer reads or sets exactly
		/// that one bit of flags_.
		/// </summary>
		public const Int32 Flag_DigitalStock = 1 << 2;
		public const Int32 Flag_AnalogStock  = 1 << 3;
		public const Int32 Flag_PrintCount   = 1 << 6;
		public const Int32 Flag_KaikaDate    = 1 << 9;
		public const Int32 Flag_ChoKaikaDate = 1 << 10;
		public const Int32 Flag_Created      = 1 << 13;

		/// <summary>
		/// A card built with the id constructor starts with Flag_Created set, so it reports
		/// IsChanged until clearFlags runs.
		/// </summary>
		private BitVector32 flags_ = new BitVector32();

		public Boolean Selected { get; set; }

		public void clearFlags() {
			flags_ = new BitVector32();
		}

		public Boolean IsChanged {
			get => !(0 == flags_.Data);
		}

		//============================================================

		public Int32 ID {
			get => cardId_;
		}
		private Int32 cardId_;

		public Int32 Level {
			get => level_;
		}
		private Int32 level_;

		public Int32 Exp {
			get => exp_;
		}
		private Int32 exp_;

		/// <summary>
		/// OwnCount, PrintedCount and PrintableCount are the server-side values. copyFrom seeds the
		/// Local counterparts from them, and copyTo writes only these back, never the local ones.
		/// </summary>
		public Int32 OwnCount {
			get => digitalStock_;
		}
		private Int32 digitalStock_;

		public Int32 PrintedCount {
			get => analogStock_;
		}
		private Int32 analogStock_;

		public Int32 PrintableCount {
			get => printCount_;
		}
		private Int32 printCount_;

		/// <summary>
		/// useCount_ and isNew_ only travel from copyFrom to copyTo. IsNew reads isCardMakerNew_,
		/// not isNew_.
		/// </summary>
		private Int32 useCount_;
		private Boolean isNew_;

		public Boolean HasValidData {
			// Needs resetData to have run, since cardData_ and charaData_ are unset after the
			// parameterless constructor.
			get => (0 < cardData_.GetID()) && (0 < charaData_.GetID());
		}

		public void addPrintableCount(Int32 count) {
			// Int32.MaxValue is the limit passed to addClamped. The flag is set even when count is
			// zero.
			printCount_ = Utility.addClamped(printCount_, count, Int32.MaxValue);
			flags_[Flag_PrintCount] = true;
		}

		public void subPrintableCount(Int32 count) {
			// Floors at zero, so 3 minus 5 gives 0. A negative count raises the total, and the
			// flag is set either way.
			printCount_ = Mathf.Max(0, printCount_ - count);
			flags_[Flag_PrintCount] = true;
		}

		public void addOwnCount(Int32 count) {
			// カードのデジタル在庫保持上限 = 初期レア度に依存
			Int32 countMax = MU3Static.getCardOwnCountMax(Rarity);
			digitalStock_ = Utility.addClamped(digitalStock_, count, countMax);
			// Refreshes power and the max values after the change; addPrintedCount does not call
			// updateStatus.
			updateStatus();
			flags_[Flag_DigitalStock] = true;
		}

		public void addPrintedCount(Int32 count) {
			// カードのアナログ在庫保持上限 = 初期レア度に依存
			Int32 countMax = MU3Static.getCardOwnCountMax(Rarity);
			analogStock_ = Utility.addClamped(analogStock_, count, countMax);
			flags_[Flag_AnalogStock] = true;
		}

		public Int32 LocalOwnCount {
			get => localDigitalStock_;
		}

		public Int32 LocalPrintedCount {
			get => localAnalogStock_;
		}

		public Boolean IsPrintable {
			// Reads the local printable count, so a card is printable only while that count is
			// positive and the deadline has not passed.
			get => (0 < localPrintCount_) && !IsExpired;
		}

		public Boolean IsExpired {
			get {
				var deadLine = PrintDeadline;
				// A deadline of DateTime.MinValue means none is set, so such a card never expires.
				// Otherwise the card expires once HomeDate is later than midnight of the end day.
				return (DateTime.MinValue.Date < deadLine) && (deadLine < MU3Context.Instance.HomeDate);
			}
		}
		public Boolean DisplayPrintDeadline {
			get {
				var deadLine = PrintDeadline;
				if(deadLine <= DateTime.MinValue.Date) {
					return false;
				}
				// Example: 10 days left gives 10.0 and true, while 31 days gives false. A negative
				// span means HomeDate is past the deadline, where IsExpired is true, and also
				// gives false.
				var leftTime = deadLine - MU3Context.Instance.HomeDate;
				return (0.0 <= leftTime.TotalDays) && (leftTime.TotalDays <= 30.0);
			}
		}
		public DateTime PrintDeadline {
			// Dropping the time of day makes comparisons against HomeDate use midnight of the end
			// day.
			get => cardData_.PrintEndDateTime.Date;
		}

		public Int32 LocalPrintableCount {
			get => localPrintCount_;
		}

		/// <summary>
		/// The local counts set no flags and are not written by copyTo.
		/// </summary>
		public void addLocalPrintableCount(Int32 count) {
			localPrintCount_ = Utility.addClamped(localPrintCount_, count, Int32.MaxValue);
		}

		public void subLocalPrintableCount(Int32 count) {
			localPrintCount_ = Mathf.Max(0, localPrintCount_ - count);
		}

		public void addLocalOwnCount(Int32 count) {
			// カードのデジタル在庫保持上限 = 初期レア度に依存
			Int32 countMax = MU3Static.getCardOwnCountMax(Rarity);
			localDigitalStock_ = Utility.addClamped(localDigitalStock_, count, countMax);
		}

		public void addLocalPrintedCount(Int32 count) {
			// カードのアナログ在庫保持上限 = 初期レア度に依存
			Int32 countMax = MU3Static.getCardOwnCountMax(Rarity);
			localAnalogStock_ = Utility.addClamped(localAnalogStock_, count, countMax);
		}

		public Boolean IsNew {
			// Only the id constructor sets this; copyFrom leaves it as it was, so a loaded record
			// on a fresh instance reads false.
			get => isCardMakerNew_;
		}
		private Boolean isCardMakerNew_;

		public Boolean IsCreated {
			get => flags_[Flag_Created];
		}

		public DateTime KaikaDate {
			get => kaikaDate_;
			// Assigning any value, even DateTime.MinValue, sets the flag, so IsKaikaInThisTime can
			// be true while IsKaika stays false. Status is refreshed because IsKaika raises
			// MaxLevel.
			set {
				kaikaDate_ = value;
				flags_[Flag_KaikaDate] = true;
				updateAwakeNo();
				updateStatus();
			}
		}
		private DateTime kaikaDate_;

		public DateTime ChoKaikaDate {
			get => choKaikaDate_;
			// IsChoKaika switches power to the top level parameter, so status must be recalculated
			// after the date changes.
			set {
				choKaikaDate_ = value;
				flags_[Flag_ChoKaikaDate] = true;
				updateAwakeNo();
				updateStatus();
			}
		}
		private DateTime choKaikaDate_;

		public Boolean IsKaika {
			// DateTime.MinValue means not reached; the id constructor sets it, and any later date
			// counts as reached.
			get => DateTime.MinValue < kaikaDate_;
		}
		public Boolean IsChoKaika {
			get => DateTime.MinValue < choKaikaDate_;
		}

		public Boolean IsEnableChoKaika {
			get {
				// すでに超解しているなら無効
				if(IsChoKaika) {
					return false;
				}
				// レアリティによって超解に必要なレベルが異なる
				var level = (RarityType.white == Rarity) ? 100 : 70;
				// Example: a non-white card at level 70 qualifies, while a white one needs level
				// 100.
				return (level <= Level);
			}
		}


		public Boolean IsKaikaInThisTime {
			// Stays true from the setter call until clearFlags, whatever date was assigned.
			get => flags_[Flag_KaikaDate];
		}
		public Boolean IsChoKaikaInThisTime {
			get => flags_[Flag_ChoKaikaDate];
		}

		public Boolean IsAcquired {
			get => isAcquired_;
		}
		private Boolean isAcquired_;

		public DateTime CreatedDate {
			get => created_;
		}
		private DateTime created_;

		//============================================================

		public CardData CardData {
			get => cardData_;
		}
		/// <summary>
		/// Null until resetData runs. resetData substitutes an empty CardData for an unknown id,
		/// and Rarity and the other forwarded properties below read this field directly.
		/// </summary>
		private CardData cardData_;

		public CharaData CharaData {
			get => charaData_;
		}
		private CharaData charaData_;

		// 以下（主に初期レア度をそのまま持つ）
		public RarityType Rarity => cardData_.Rarity;
		public AttributeType Attribute => cardData_.Attribute;
		public StringID School => cardData_.School;
		public GakunenEnum Grade => (GakunenEnum)cardData_.Gakunen.id;
		public Int32 SortOrder => cardData_.SortOrder;

		/// <summary>
		///　現在のレベル補正済みで上昇型センサーを加味した値
		/// </summary>
		public Int32 Power {
			get => power_;
		}
		/// <summary>
		/// カードの最大レベル(イラストの解放状態を加味した値)
		/// </summary>
		public Int32 MaxLevel {
			get => maxLevel_;
		}
		/// <summary>
		/// 完全に覚醒した時点でのパワー
		/// </summary>
		public Int32 MaxPower {
			get => maxPower_;
		}
		/// <summary>
		/// 0:カット、1:改、2:超の状態を表す値
		/// </summary>
		public Int32 AwakeNo {
			get => awakeNo_;
		}

		/// <summary>
		/// These start as copies of the server counts in copyFrom and then move only through the
		/// Local add and sub methods.
		/// </summary>
		private Int32 localDigitalStock_;
		private Int32 localAnalogStock_;
		private Int32 localPrintCount_;
		/// <summary>
		/// Cached by updateAwakeNo and updateStatus, and recomputed only where those run, not by
		/// the Local adders.
		/// </summary>
		private Int32 power_;
		private Int32 maxLevel_;
		private Int32 maxPower_;
		private Int32 awakeNo_;

		//============================================================
		private readonly static Int32[] LevelLimits = {
			1,
			50,
			55,
			60,
			65,
			70,
			80,
			90,
			100,
			100000
		};

		/// <summary>
		/// The constructor takes attack before level, the reverse of the field order.
		/// </summary>
		public struct LevelParam {
			public Int32 level_;
			public Int32 attack_;

			public LevelParam(Int32 attack, Int32 level) {
				level_ = level;
				attack_ = attack;
			}
		}

		//============================================================

		public void resetData() {
			// Needs CommonContext to exist. The character lookup uses the CharaID of whichever
			// CardData was just stored, so the order of the two lookups matters.
			var manager = ContextBase<CommonContext>.Instance.MU3DataManager;
			var cardData = manager.getCard(cardId_);
			cardData_ = (null != cardData) ? cardData : new CardData();
			// カードデータからキャラデータを取得
			var charaData = manager.getChara(cardData_.CharaID.id);
			charaData_ = (null != charaData) ? charaData : new CharaData();
		}

		//============================================================
		public MU3UserCard() {
		}

		/// <summary>
		/// resetData must run before updateAwakeNo and updateStatus, because Rarity and LevelParam
		/// come from cardData_. With LocalOwnCount still zero, calcMaxLevel clamps it to 1, which
		/// gives the base max level.
		/// </summary>
		public MU3UserCard(Int32 cardId) {
			Selected       = false;
			cardId_        = cardId;
			digitalStock_  = 0;
			analogStock_   = 0;
			level_         = 1;
			exp_           = 0;
			printCount_    = 0;
			useCount_      = 0;
			isNew_         = true;
			kaikaDate_     = DateTime.MinValue;
			choKaikaDate_  = DateTime.MinValue;
			isAcquired_    = false;
			created_       = NetPacketUtil.LocalNow;
			resetData();
			updateAwakeNo();
			updateStatus();
			// カードメーカで作成したデータは作成ビットを立てる
			flags_[Flag_Created] = true;
			// フィールドは初期値になっているハズだけども、明示
			isCardMakerNew_ = true;
			localDigitalStock_ = 0;
			localAnalogStock_ = 0;
			localPrintCount_ = 0;
		}

		/// <summary>
		/// Leaves flags_ and isCardMakerNew_ as they were. It copies the loaded counts into the
		/// local fields before updateStatus, so MaxLevel reflects the loaded digital count.
		/// </summary>
		public void copyFrom(UserCard userCard) {
			Selected       = false;
			cardId_        = userCard.cardId;
			digitalStock_  = userCard.digitalStock;
			analogStock_   = userCard.analogStock;
			level_         = userCard.level;
			exp_           = userCard.exp;
			printCount_    = userCard.printCount;
			useCount_      = userCard.useCount;
			isNew_         = userCard.isNew;
			kaikaDate_     = NetPacketUtil.toDateTime(userCard.kaikaDate);
			choKaikaDate_  = NetPacketUtil.toDateTime(userCard.choKaikaDate);
			isAcquired_    = userCard.isAcquired;
			created_       = NetPacketUtil.toDateTime(userCard.created);
			localDigitalStock_ = digitalStock_;
			localAnalogStock_ = analogStock_;
			localPrintCount_ = printCount_;
			resetData();
			updateAwakeNo();
			updateStatus();
		}

		public void copyTo(UserCard userCard) {
			userCard.cardId             = cardId_;
			userCard.digitalStock       = digitalStock_;
			userCard.analogStock        = analogStock_;
			userCard.level              = level_;
			// Writes the cached maxLevel_, which depends on the local digital count.
			userCard.maxLevel           = maxLevel_;
			userCard.exp                = exp_;
			userCard.printCount         = printCount_;
			userCard.useCount           = useCount_;
			userCard.isNew              = isNew_;
			userCard.kaikaDate          = NetPacketUtil.toString(kaikaDate_);
			userCard.choKaikaDate       = NetPacketUtil.toString(choKaikaDate_);
			// Sends the ChoKaika skill once ChoKaika is reached and the normal skill otherwise;
			// with no card data loaded it sends 0.
			userCard.skillId			= (null != cardData_) ? (IsChoKaika ? cardData_.ChoKaikaSkillID.GetID() : cardData_.SkillID.GetID()) : 0;
			userCard.isAcquired         = isAcquired_;
			userCard.created            = NetPacketUtil.toString(created_);
		}

		//============================================================

		/// <summary>
		/// 現在値で計算
		/// </summary>
		/// <returns>現在の最大Lvを返す</returns>
		public Int32 calcMaxLevel() {
			return calcMaxLevel(Rarity, IsKaika);
		}

		/// <summary>
		/// 現在保持枚数で計算
		/// </summary>
		public Int32 calcMaxLevel(RarityType rarity, Boolean isKaika) {
			// Uses the local digital count, not OwnCount.
			return calcMaxLevel(rarity, LocalOwnCount, isKaika);
		}

		/// <summary>
		/// 現在のレベルとカードの加算パワーを計算
		/// </summary>
		public Int32 calcPower() {
			return calcLevelPower(CardData.LevelParam, Level, IsChoKaika);
		}

		/// <summary>
		/// 指定したレベルでのパワーを計算
		/// </summary>
		public Int32 calcLevelPower(Int32 level, Boolean isChoKaika) {
			return calcLevelPower(CardData.LevelParam, level, isChoKaika);
		}
		/// <summary>
		/// カードのランク・カード保持枚数・超解状態で、最大レベルを求める
		/// </summary>
		public static Int32 calcMaxLevel(RarityType rarity, Int32 ownCount, Boolean isKaika) {
			// 超解による引数 (超解で+40, カットで+0)
			Int32 kaika = (isKaika) ? 1 : 0;
			// ランクによる引数 (ランクホワイトで所持枚数11、それ以外は所持枚数5)
			Int32 rare = ((RarityType.white >= rarity) ? MU3Static.CardOwnCountMaxNormal : MU3Static.CardOwnCountMaxRare);
			// Clamps to 1 through the cap, then subtracts one to count the extra cards beyond the
			// first: 0 or 1 card gives 0, 3 cards give 2, and any count above the cap gives the
			// cap minus 1.
			ownCount = Mathf.Clamp(ownCount, 1, rare) - 1;
			// With 3 cards and isKaika true, the result is MaxLevelBase plus two times
			// LevelMaxGainPerCard plus one LevelMaxGainPerPrint.
			return MU3Static.MaxLevelBase + ownCount * MU3Static.LevelMaxGainPerCard + kaika * MU3Static.LevelMaxGainPerPrint;
		}

		/// <summary>
		/// CardDataに対応するカードに対して最大ownCount
		/// </summary>
		/// <param name="cardData"></param>
		public static Int32 calcMaxOwnCount(CardData cardData) {
			RarityType rarity = cardData.Rarity;
			// Enum order matters here: white and every rarity ordered below it use the normal cap,
			// and all higher rarities use the rare cap, the same choice calcMaxLevel makes.
			return ((RarityType.white >= rarity) ? MU3Static.CardOwnCountMaxNormal : MU3Static.CardOwnCountMaxRare);
		}

		/// <summary>
		/// levelParams holds one power value per breakpoint in LevelLimits, in the same order. A
		/// null or empty list gives 0.
		/// </summary>
		public static Int32 calcLevelPower(ReadOnlyCollection<Int32> levelParams, Int32 level, Boolean isChoKaika) {
			if((null == levelParams) || (levelParams.Count <= 0)) {
				return 0;
			}
			// Only as many breakpoints as both arrays have take part; extra entries in either are
			// ignored.
			var maxCount = Mathf.Min(levelParams.Count, LevelLimits.Length);
			// 超解できているカードは、LvMaxのパワー値をるだけ
			if(isChoKaika) {
				// Level is ignored here: with ten values this returns entry 9.
				return levelParams[maxCount - 1];
			}
			// レベルが該当する区間数値を取得する
			var limitIndex = -1; // -1は、現在のレベルが異常値であるとする
			// Picks the first interval whose bounds include level, so a level on a breakpoint
			// falls in the lower interval. Level 50 lands in 1 to 50 and interpolates exactly to
			// entry 1, while a level below 1 or above the last usable breakpoint leaves -1.
			for(var i = 0; i < maxCount - 1; i++) {
				if((LevelLimits[i] <= level) && (level <= LevelLimits[i + 1])) {
					limitIndex = i;
					break;
				}
			}
			if(limitIndex < 0) {
				return 0;
			}
			// No interpolation happens in the last interval. With ten values, levels 101 through
			// 100000 return entry 8, and level 100 also reaches entry 8 by interpolating 90 to 100
			// at ratio 1.
			if((maxCount - 2) <= limitIndex) {
				// 最終限界値なら、最後の値
				return levelParams[limitIndex];
			}
			// 区間内暫定パワー値を割り出す
			var prevLevel = LevelLimits[limitIndex];
			var nextLevel = LevelLimits[limitIndex + 1];
			// Example: level 52 lies in 50 to 55, giving a ratio of 2 / 5 = 0.4. With entries of
			// 1000 and 1100 this gives 1040 before the cast truncates the fraction.
			var ratio = (Single)(level - prevLevel) / (Single)(nextLevel - prevLevel);
			var paramValue = Mathf.Lerp((Single)levelParams[limitIndex], (Single)levelParams[limitIndex + 1], ratio);
			return (Int32)paramValue;
		}

		public static Int32 calcLevelPower(Int32 cardId, Int32 level, Boolean isChoKaika) {
			// カードメーカの起動時から呼ばれることがある
			if(!ContextBase<CommonContext>.Exists) {
				return 0;
			}

			var cardData = ContextBase<CommonContext>.Instance.MU3DataManager.getCard(cardId);
			return calcLevelPower(cardData.LevelParam, level, isChoKaika);
		}

		//============================================================

		/// <summary>
		/// パワーやレベル上限値の計算
		/// </summary>
		private void updateStatus() {
			// maxPower_ reuses maxLevel_, so maxLevel_ must be computed first. maxLevel_ follows
			// rarity, LocalOwnCount and the Kaika state; power_ follows Level and the ChoKaika
			// state.
			power_ = calcPower();
			maxLevel_ = calcMaxLevel();
			maxPower_ = calcLevelPower(maxLevel_, IsChoKaika);
		}

		/// <summary>
		/// 超越・解放状態から、表示するイラスト種類を計算し反映
		/// </summary>
		private void updateAwakeNo() {
			// ChoKaika takes precedence, so a card with both dates set gets value 2.
			if(IsChoKaika) {
				awakeNo_ = 2;
			}
			else if(IsKaika) {
				awakeNo_ = 1;
			}
			else { // カット(初期値)
				awakeNo_ = 0;
			}
		}
	}
}
