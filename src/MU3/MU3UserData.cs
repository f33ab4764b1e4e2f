/*
 * Mirrors one player's profile record. copyFrom loads every field from a UserData packet,
 * converting date strings with NetPacketUtil.toDateTime and version strings with Version.TryParse,
 * and copyTo writes them back in the same string form. Between those calls, the jewel and money
 * methods adjust balances and their running totals, and updatePlace refreshes the last game,
 * place, region and client fields from the system. Jewels granted per card are recorded in
 * ecoBonusAlmity_ so removeEcoBonusAlmity can take them back, while fixEcoBonusAlmity drops the
 * record and makes the grant permanent.
 */
using System;
using System.Collections.Generic;
using CardMaker.Common;
using CardMaker.MU3.DB;
using UnityEngine;
using Utility = CardMaker.Common.Utility;
using Version = CardMaker.Common.Version;

namespace CardMaker.MU3 {
	public class MU3UserData {
		public Boolean IsDirty {
			// Inside this class, only the EventWatchedDate setter raises it; callers set and clear
			// it otherwise.
			get => dirty_;
			set => dirty_ = value;
		}
		private Boolean dirty_;

		public Version CompatibleCardMakerVersion {
			// Filled only by copyFrom, with no setter.
			get => compatibleCmVersion_;
		}
		private Version compatibleCmVersion_;

		public String AccessCode {
			get => accessCode_;
			set => accessCode_ = value;
		}
		private String accessCode_ = String.Empty;

		public Int64 UserID {
			get => userId_;
			set => userId_ = value;
		}
		private Int64 userId_ = 999999;

		public String UserName {
			get => userName_;
		}
		private String userName_ = String.Empty;

		public Int32 BattlePoint {
			get => battlePoint_;
		}
		private Int32 battlePoint_;

		public Int32 TrophyID {
			get => trophyId_;
		}
		private Int32 trophyId_;

		public Int32 Level {
			get => level_;
		}
		private Int32 level_;

		public String LevelString {
			get {
				if(0 < Reincarnation) {
					// A positive reincarnation count comes first and the level is padded to at
					// least two digits: 2 and 5 give "205", and 2 and 123 give "2123".
					return String.Format("{0}{1:D2}", Reincarnation, Level);
				}
				return Level.ToString();
			}
		}

		public Int32 Reincarnation {
			get => reincarnationNum_;
		}
		private Int32 reincarnationNum_;

		public Int32 PlayerRating {
			get => playerRating_;
		}
		private Int32 playerRating_;

		public DateTime LastPlayDate {
			get => lastPlayDate_;
		}

		public Int64 Money {
			get => point_;
			// Stored as Int64, but addGachaBonusMoney narrows it to Int32 for its addition.
			set => point_ = value;
		}
		private Int64 point_;

		public Int64 TotalMoney {
			get => totalPoint_;
			set => totalPoint_ = value;
		}
		private Int64 totalPoint_;

		public Int32 AlmityJewel {
			get => jewelCount_;
		}
		private Int32 jewelCount_;

		public Int32 TotalAlmityJewel {
			get => totalJewelCount_;
		}
		private Int32 totalJewelCount_;

		//============================================================

		public Boolean isTutorialTipsFlag(UserTipsTutorialFlags.TipsTutorialKind flag) {
			// Each TipsTutorialKind value picks one bit of playedTutorialBit_, so kind 3 tests
			// mask 8. C# masks an Int32 shift count to 0 through 31, so kinds of 32 or more would
			// alias lower bits.
			var bit = 1 << (Int32)flag;
			return bit == (playedTutorialBit_ & bit);
		}

		public void setTutorialTipsFlag(UserTipsTutorialFlags.TipsTutorialKind flag) {
			var bit = 1 << (Int32)flag;
			// Bits are only ever set here; the only way one is cleared is copyFrom overwriting the
			// whole value.
			playedTutorialBit_ |= bit;
		}
		private Int32 playedTutorialBit_;

		//============================================================
		private struct Bonus {
			/// <summary>
			/// id_ is the card id, and value_ is the jewel amount that actually landed for it.
			/// </summary>
			public Int32 id_;
			public Int32 value_;

			public Bonus(Int32 id,Int32 value) {
				id_ = id;
				value_ = value;
			}
		}

		/// <summary>
		/// Entries are appended in grant order. The lookups below act only on the first entry with
		/// a matching card id, so a card granted twice needs two removals or fixes.
		/// </summary>
		private List<Bonus> ecoBonusAlmity_ = new List<Bonus>(16);

		public Int32 findEcoBonusAlmity(Int32 cardId) {
			for(Int32 i = 0; i < ecoBonusAlmity_.Count; i++) {
				if(ecoBonusAlmity_[i].id_ == cardId) {
					return ecoBonusAlmity_[i].value_;
				}
			}
			// Returns 0 when the card has no recorded grant.
			return 0;
		}

		public Int32 LastEmoneyBrand {
			get => lastEmoneyBrand_;
			set => lastEmoneyBrand_ = value;
		}

		public Int32 LastEmoneyCredit {
			get => lastEmoneyCredit_;
			set => lastEmoneyCredit_ = value;
		}

		public void addEcoBonusAlmity(Int32 cardId, SByte add) {
			// addClamped gets MaxAlmighty as its limit, and delta records the change that actually
			// resulted: if the limit leaves room for only 2 of an add of 5, the record holds 2.
			// The total takes the full add with Int32.MaxValue as its limit.
			Int32 velocity = jewelCount_;
			jewelCount_ = Utility.addClamped(jewelCount_, add, GamePointIDEnum.getValue(GamePointID.MaxAlmighty));
			Int32 delta = jewelCount_ - velocity;
			totalJewelCount_ = Utility.addClamped(totalJewelCount_, add, Int32.MaxValue);
			ecoBonusAlmity_.Add(new Bonus(cardId, delta));
		}

		public void removeEcoBonusAlmity(Int32 cardId) {
			for(Int32 i = 0; i < ecoBonusAlmity_.Count; i++) {
				if(ecoBonusAlmity_[i].id_ == cardId) {
					var val = ecoBonusAlmity_[i].value_;
					// Both counts give back the recorded value and are floored at zero; only the
					// first matching record is removed.
					jewelCount_ = Mathf.Max(jewelCount_ - val, 0);
					totalJewelCount_ = Mathf.Max(totalJewelCount_ - val, 0);
					ecoBonusAlmity_.RemoveAt(i);
					return;
				}
			}
		}

		public void fixEcoBonusAlmity(Int32 cardId) {
			for(Int32 i = 0; i < ecoBonusAlmity_.Count; i++) {
				if(ecoBonusAlmity_[i].id_ == cardId) {
					// Leaves the counts as they are and drops only the record, so the grant can no
					// longer be taken back.
					ecoBonusAlmity_.RemoveAt(i);
					return;
				}
			}
		}

		public void addGachaBonusAlmity(Int32 add) {
			// Keeps no record, so removeEcoBonusAlmity cannot undo a gacha grant.
			jewelCount_ = Utility.addClamped(jewelCount_, add, GamePointIDEnum.getValue(GamePointID.MaxAlmighty));
			totalJewelCount_ = Utility.addClamped(totalJewelCount_, add, Int32.MaxValue);
		}

		public void addGachaBonusMoney(Int32 add) {
			// point_ is narrowed to Int32 for the addition with MaxCurrency as its limit, while
			// the total stays Int64 with Int64.MaxValue as its limit.
			point_ = Utility.addClamped((Int32)point_, add, GamePointIDEnum.getValue(GamePointID.MaxCurrency));
			totalPoint_ = Utility.addClamped(totalPoint_, add, Int64.MaxValue);
		}

		public DateTime EventWatchedDate {
			get => cmEventWatchedDate_;
			set {
				// Marks the data dirty even when the date is unchanged.
				cmEventWatchedDate_ = value;
				dirty_ = true;
			}
		}

		public void clear() {
			// Resets only the user id and the bonus records; balances and profile fields keep
			// their values.
			userId_ = 0;
			ecoBonusAlmity_.Clear();
		}

		//============================================================
		public void copyFrom(UserData userData) {
			// The access code goes through NetPacketUtil.correct before it is stored; copyTo
			// writes the stored form back.
			accessCode_                = NetPacketUtil.correct(userData.accessCode);
			userName_                  = userData.userName;
			level_                     = userData.level;
			reincarnationNum_          = userData.reincarnationNum;
			exp_                       = userData.exp;
			point_                     = userData.point;
			totalPoint_                = userData.totalPoint;
			playCount_                 = userData.playCount;
			jewelCount_                = userData.jewelCount;
			totalJewelCount_           = userData.totalJewelCount;
			playerRating_              = userData.playerRating;
			highestRating_             = userData.highestRating;
			battlePoint_               = userData.battlePoint;
			nameplateId_               = userData.nameplateId;
			trophyId_                  = userData.trophyId;
			cardId_                    = userData.cardId;
			characterId_               = userData.characterId;
			tabSetting_                = userData.tabSetting;
			tabSortSetting_            = userData.tabSortSetting;
			cardCategorySetting_       = userData.cardCategorySetting;
			cardSortSetting_           = userData.cardSortSetting;
			playedTutorialBit_         = userData.playedTutorialBit;
			firstTutorialCancelNum_    = userData.firstTutorialCancelNum;
			sumTechHighScore_          = userData.sumTechHighScore;
			sumTechBasicHighScore_     = userData.sumTechBasicHighScore;
			sumTechAdvancedHighScore_  = userData.sumTechAdvancedHighScore;
			sumTechExpertHighScore_    = userData.sumTechExpertHighScore;
			sumTechMasterHighScore_    = userData.sumTechMasterHighScore;
			sumTechLunaticHighScore_   = userData.sumTechLunaticHighScore;
			sumBattleHighScore_        = userData.sumBattleHighScore;
			sumBattleBasicHighScore_   = userData.sumBattleBasicHighScore;
			sumBattleAdvancedHighScore_ = userData.sumBattleAdvancedHighScore;
			sumBattleExpertHighScore_  = userData.sumBattleExpertHighScore;
			sumBattleMasterHighScore_  = userData.sumBattleMasterHighScore;
			sumBattleLunaticHighScore_ = userData.sumBattleLunaticHighScore;
			eventWatchedDate_          = NetPacketUtil.toDateTime(userData.eventWatchedDate);
			cmEventWatchedDate_        = NetPacketUtil.toDateTime(userData.cmEventWatchedDate);
			// First
			firstGameId_               = userData.firstGameId;
			// The bool results of TryParse are ignored, so whatever each call assigns through its
			// out parameter becomes the field.
			Version.TryParse(userData.firstRomVersion, out firstRomVersion_);
			Version.TryParse(userData.firstDataVersion, out firstDataVersion_);
			firstPlayDate_             = NetPacketUtil.toDateTime(userData.firstPlayDate);
			// Last
			lastGameId_                = userData.lastGameId;
			Version.TryParse(userData.lastRomVersion, out lastRomVersion_);
			Version.TryParse(userData.lastDataVersion, out lastDataVersion_);
			Version.TryParse(userData.compatibleCmVersion, out compatibleCmVersion_);
			lastPlayDate_              = NetPacketUtil.toDateTime(userData.lastPlayDate);
			lastPlaceId_               = userData.lastPlaceId;
			lastPlaceName_             = userData.lastPlaceName;
			lastRegionId_              = userData.lastRegionId;
			lastRegionName_            = userData.lastRegionName;
			lastAllNetId_              = userData.lastAllNetId;
			lastClientId_              = userData.lastClientId;
			lastUsedDeckId_            = userData.lastUsedDeckId;
			lastPlayMusicLevel_        = userData.lastPlayMusicLevel;
			lastEmoneyBrand_           = userData.lastEmoneyBrand;
			lastEmoneyCredit_          = userData.lastEmoneyCredit;
		}

		public void copyTo(UserData userData) {
			userData.accessCode              = accessCode_;
			userData.userName                = userName_;
			userData.level                   = level_;
			userData.reincarnationNum        = reincarnationNum_;
			userData.exp                     = exp_;
			userData.point                   = point_;
			userData.totalPoint              = totalPoint_;
			userData.playCount               = playCount_;
			userData.jewelCount              = jewelCount_;
			userData.totalJewelCount         = totalJewelCount_;
			userData.playerRating            = playerRating_;
			userData.highestRating           = highestRating_;
			userData.battlePoint             = battlePoint_;
			userData.nameplateId             = nameplateId_;
			userData.trophyId                = trophyId_;
			userData.cardId                  = cardId_;
			userData.characterId             = characterId_;
			userData.tabSetting              = tabSetting_;
			userData.tabSortSetting          = tabSortSetting_;
			userData.cardCategorySetting     = cardCategorySetting_;
			userData.cardSortSetting         = cardSortSetting_;
			userData.playedTutorialBit       = playedTutorialBit_;
			userData.firstTutorialCancelNum  = firstTutorialCancelNum_;
			userData.sumTechHighScore        = sumTechHighScore_;
			userData.sumTechBasicHighScore   = sumTechBasicHighScore_;
			userData.sumTechAdvancedHighScore = sumTechAdvancedHighScore_;
			userData.sumTechExpertHighScore  = sumTechExpertHighScore_;
			userData.sumTechMasterHighScore  = sumTechMasterHighScore_;
			userData.sumTechLunaticHighScore = sumTechLunaticHighScore_;
			userData.sumBattleHighScore      = sumBattleHighScore_;
			userData.sumBattleBasicHighScore = sumBattleBasicHighScore_;
			userData.sumBattleAdvancedHighScore = sumBattleAdvancedHighScore_;
			userData.sumBattleExpertHighScore = sumBattleExpertHighScore_;
			userData.sumBattleMasterHighScore = sumBattleMasterHighScore_;
			userData.sumBattleLunaticHighScore = sumBattleLunaticHighScore_;
			userData.eventWatchedDate        = NetPacketUtil.toString(eventWatchedDate_);
			userData.cmEventWatchedDate      = NetPacketUtil.toString(cmEventWatchedDate_);

			// First
			userData.firstGameId             = firstGameId_;
			// Versions go out in their ToString form, the reverse of the TryParse step in
			// copyFrom.
			userData.firstRomVersion         = firstRomVersion_.ToString();
			userData.firstDataVersion        = firstDataVersion_.ToString();
			userData.firstPlayDate           = NetPacketUtil.toString(firstPlayDate_);
			// Last
			userData.lastGameId              = lastGameId_;
			userData.lastRomVersion          = lastRomVersion_.ToString();
			userData.lastDataVersion         = lastDataVersion_.ToString();
			userData.compatibleCmVersion     = compatibleCmVersion_.ToString();
			userData.lastPlayDate            = NetPacketUtil.toString(lastPlayDate_);
			userData.lastPlaceId             = lastPlaceId_;
			userData.lastPlaceName           = lastPlaceName_;
			userData.lastRegionId            = lastRegionId_;
			userData.lastRegionName          = lastRegionName_;
			userData.lastAllNetId            = lastAllNetId_;

			userData.lastClientId            = lastClientId_;

			userData.lastUsedDeckId          = lastUsedDeckId_;
			userData.lastPlayMusicLevel      = lastPlayMusicLevel_;
			userData.lastEmoneyBrand         = lastEmoneyBrand_;
			userData.lastEmoneyCredit        = lastEmoneyCredit_;
		}

		public void updatePlace() {
			// Takes the first entry of RegionNames as the region name and resets lastAllNetId_ to
			// 0 instead of reading it. These values reach the packet only through a later copyTo.
			lastGameId_ = AMDaemon.System.GameId;
			lastPlaceId_ = (Int32)AMDaemon.Allnet.Auth.LocationId;
			lastPlaceName_ = AMDaemon.Allnet.Auth.LocationName;
			lastRegionId_ = AMDaemon.Allnet.Auth.RegionCode;
			lastRegionName_ = AMDaemon.Allnet.Auth.RegionNames[0];
			lastAllNetId_ = 0;
			lastClientId_ = AMDaemon.System.KeychipId.ShortValue;
		}

		/// <summary>
		/// Fields exp_ through sumBattleLunaticHighScore_ have no accessor here and only travel
		/// between copyFrom and copyTo.
		/// </summary>
		private Int64 exp_;
		private Int32 playCount_;
		private Int32 highestRating_;
		private Int32 nameplateId_;
		private Int32 cardId_;
		private Int32 characterId_;
		private Int32 tabSetting_;
		private Int32 tabSortSetting_;
		private Int32 cardCategorySetting_;
		private Int32 cardSortSetting_;
		private Int32 firstTutorialCancelNum_;
		private Int64 sumTechHighScore_;
		private Int64 sumTechBasicHighScore_;
		private Int64 sumTechAdvancedHighScore_;
		private Int64 sumTechExpertHighScore_;
		private Int64 sumTechMasterHighScore_;
		private Int64 sumTechLunaticHighScore_;
		private Int64 sumBattleHighScore_;
		private Int64 sumBattleBasicHighScore_;
		private Int64 sumBattleAdvancedHighScore_;
		private Int64 sumBattleExpertHighScore_;
		private Int64 sumBattleMasterHighScore_;
		private Int64 sumBattleLunaticHighScore_;
		/// <summary>
		/// eventWatchedDate_ is also pass-through; cmEventWatchedDate_ is the field
		/// EventWatchedDate exposes.
		/// </summary>
		private DateTime eventWatchedDate_;
		private DateTime cmEventWatchedDate_;
		private DateTime firstPlayDate_;
		private DateTime lastPlayDate_;
		/// <summary>
		/// The place, region, client and game id fields are overwritten by updatePlace as well as
		/// by copyFrom.
		/// </summary>
		private Int32 lastPlaceId_;
		private Int32 lastRegionId_;
		private Int32 lastAllNetId_;
		private Int32 lastUsedDeckId_;
		private Int32 lastPlayMusicLevel_;
		private Int32 lastEmoneyBrand_;
		private Int32 lastEmoneyCredit_;

		/// <summary>
		/// Versions start as new Version() and strings as empty, so copyTo on an instance that was
		/// never loaded still has values to write.
		/// </summary>
		private String firstGameId_ = String.Empty;
		private Version firstRomVersion_ = new Version();
		private Version firstDataVersion_ = new Version();

		private String lastGameId_ = String.Empty;
		private Version lastRomVersion_ = new Version();
		private Version lastDataVersion_ = new Version();
		private String lastPlaceName_ = String.Empty;
		private String lastRegionName_ = String.Empty;
		private String lastClientId_ = String.Empty;
	}
}
