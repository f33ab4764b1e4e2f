/*
 * Wraps the singleton data manager with lookups that turn a card id or card data into its type,
 * kind, credit cost, holo flag, effect flags, and character or map data. Most queries resolve a
 * card id through getCardData, take the type from cardData.type.id, and then fetch that type's
 * data. Most steps tolerate null by returning a neutral value: None, a -1 kind, 0, false, null, or
 * MAIStatic's fallback ids. Character helpers go from card to character pack to a list of
 * character ids.
 */
using System;
using System.Linq;
using CardMaker.MAI.MaiStudio;
using UnityEngine;

namespace CardMaker.MAI {
    public static class MAIStudioHelper {
        /// <summary>
        /// Both chain through getCardData, so an unknown id yields kind -1 or type None rather than
        /// an exception.
        /// </summary>
        public static CardKind cardIdToKind(int cardId) { return getKind(getCardData(cardId)); }
        public static CardTypeName.Table cardIdToType(int cardId) { return getType(getCardData(cardId)); }

        public static string cardIdToCardTypeName(int cardId) {
            var table = cardIdToType(cardId);
            // An unknown card id turns into type None, and if None has no type data, this gives null.
            var typeData = MAIDataManager.GetInstance().getCardTypeData(table);
            return typeData == null ? null : typeData.title;
        }

        /// <summary>
        /// Null from the manager is treated as an unknown card by the checks throughout this class.
        /// </summary>
        public static CardData getCardData(int cardId) {
            return MAIDataManager.GetInstance().getCard(cardId);
        }

        /// <summary>
        /// 0 for a missing card; MAIStatic's version table has no key 0, so getVersionName(0) gives
        /// the asterisk placeholder.
        /// </summary>
        public static int cardIdToVersionId(int cardId) {
            var cardData = getCardData(cardId);
            return cardData == null ? 0 : cardData.enableVersion.id;
        }

        public static string cardIdToVersionStr(int cardId) {
            var cardData = getCardData(cardId);
            return cardData == null ? string.Empty : cardData.enableVersion.str;
        }

        /// <summary>
        /// (CardKind)(-1) marks all three misses: a null card, type None, or no type data for the
        /// type. Otherwise the kind comes from the type data.
        /// </summary>
        public static CardKind getKind(this CardData cardData) {
            if (cardData == null) return (CardKind) (-1);

            var cardType = getType(cardData);
            if (cardType == CardTypeName.Table.None) return (CardKind) (-1);

            var typeData = getCardTypeData(cardType);
            if (typeData == null) return (CardKind) (-1);

            return typeData.kind;
        }

        /// <summary>
        /// An id that matches no named enum member is kept as its raw number, since enum casts
        /// accept any int.
        /// </summary>
        public static CardTypeName.Table getType(this CardData cardData) {
            return cardData == null ? CardTypeName.Table.None : (CardTypeName.Table) cardData.type.id;
        }

        public static CardTypeData getCardTypeData(this CardData cardData) { return getCardTypeData(getType(cardData)); }

        public static CardTypeData getCardTypeData(this CardTypeName.Table cardType) {
            return MAIDataManager.GetInstance().getCardTypeData(cardType);
        }

        public static bool isValidCardId(int cardId) { return isValid(getCardData(cardId)); }

        /// <summary>
        /// Valid means the card exists and its type has type data; a card whose type id has no data
        /// fails the second check.
        /// </summary>
        public static bool isValid(this CardData cardData) {
            if (cardData == null) return false;

            var cardType = getCardTypeData(cardData);
            if (cardType == null) return false;

            return true;
        }

        public static bool existCard(int cardId) { return getCardData(cardId) != null; }

        public static bool existCardType(CardTypeName.Table cardType) { return getCardTypeData(cardType) != null; }
        public static bool existChara(int charaId) { return getCharaData(charaId) != null; }

        public static bool existCharaPack(int charaPackId) {
            return MAIDataManager.GetInstance().getCardCharaPack(charaPackId) != null;
        }

        /// <summary>
        /// Unknown card ids become type None, which has no credit entry, so all three overloads
        /// return -1 for them.
        /// </summary>
        public static int getCredit(int cardId) { return MAIStatic.getCredit(cardIdToType(cardId)); }
        public static int getCredit(this CardData cardData) { return MAIStatic.getCredit(getType(cardData)); }
        public static int getCredit(this CardTypeName.Table cardType) { return MAIStatic.getCredit(cardType); }

        public static bool isHolo(int cardId) { return MAIStatic.isHolo(cardIdToType(cardId)); }
        public static bool isHolo(this CardData cardData) { return MAIStatic.isHolo(getType(cardData)); }
        public static bool isHolo(this CardTypeName.Table cardType) { return MAIStatic.isHolo(cardType); }

        /// <summary>
        /// extendBitParameter is a bit set read by the three flag checks below: 0x01, 0x02 and
        /// 0x04. E.g. 5 (binary 101) sets the first and third but not 0x02; missing type data gives
        /// 0, so every flag is false.
        /// </summary>
        public static int getExtendBit(this CardTypeName.Table cardType) {
            var cardTypeData = getCardTypeData(cardType);
            return cardTypeData == null ? 0 : cardTypeData.extendBitParameter;
        }

        public static int getExtendBit(this CardData cardData) { return getExtendBit(getType(cardData)); }

        public static bool isMasterEff(this CardTypeName.Table cardType) { return (getExtendBit(cardType) & 0x01) != 0; }
        public static bool isMasterEff(this CardData cardData) { return isMasterEff(getType(cardData)); }

        public static bool isRatingMusicEff(this CardTypeName.Table cardType) {
            return (getExtendBit(cardType) & 0x02) != 0;
        }

        public static bool isRatingMusicEff(this CardData cardData) { return isRatingMusicEff(getType(cardData)); }

        public static bool isFreedomEff(this CardTypeName.Table cardType) { return (getExtendBit(cardType) & 0x04) != 0; }
        public static bool isFreedomEff(this CardData cardData) { return isFreedomEff(getType(cardData)); }

        /// <summary>
        /// True for any map bonus other than None, which is also what missing type data yields.
        /// </summary>
        public static bool isMapBonusEff(this CardTypeName.Table cardType) {
            return getMapBonusType(cardType) != CardMapBonus.None;
        }

        public static bool isMapBonusEff(this CardData cardData) { return isMapBonusEff(getType(cardData)); }

        public static CardMapBonus getMapBonusType(this CardTypeName.Table cardType) {
            var cardTypeData = getCardTypeData(cardType);
            return cardTypeData == null ? CardMapBonus.None : cardTypeData.mapBonus;
        }

        public static CardMapBonus getMapBonusType(this CardData cardData) { return getMapBonusType(getType(cardData)); }

        public static bool isLevelBonusEff(this CardTypeName.Table cardType) {
            var a = getMapBonusType(cardType) == CardMapBonus.GoldBonus;
            // The leading a && keeps getCardTypeData's result from being dereferenced when it is
            // null: a is only true when type data was found, as getMapBonusType returns None
            // otherwise.
            var b = a && getCardTypeData(cardType).paramId == MAIStatic.LevelUpParamId;

            return a && b;
        }

        public static bool isLevelBonusEff(this CardData cardData) {
            return isLevelBonusEff(getType(cardData));
        }

        /// <summary>
        /// 0 when the card, its pack or its list is missing.
        /// </summary>
        public static int getCharaNum(int cardId) {
            var charaList = getCharaList(cardId);
            return charaList == null ? 0 : charaList.list.Count();
        }

        /// <summary>
        /// Runs the same lookup as getCharaId but keeps only the flag, so an out-of-range index or
        /// an empty list gives false.
        /// </summary>
        public static bool isValidCharaIndex(int cardId, int charaIndex) {
            bool isValid;
            getCharaId_sub(cardId, charaIndex, out isValid);

            return isValid;
        }

        public static int getCharaId(int cardId, int charaIndex) {
            bool isValid;
            return getCharaId_sub(cardId, charaIndex, out isValid);
        }

        /// <summary>
        /// Returns the id at charaIndex and sets the flag, or else falls back with the flag left
        /// false. E.g. with list [10, 20], index 1 gives 20 (valid), index 5 or -1 gives 10, and an
        /// empty or missing list gives 101.
        /// </summary>
        private static int getCharaId_sub(int cardId, int charaIndex, out bool outIsValid) {
            outIsValid = false;

            var charaList = getCharaList(cardId);
            if ((charaList == null) || (charaList.list.Count() <= 0)) return MAIStatic.NotFoundSafeResourceCharaId;

            if ((charaIndex < 0) || (charaList.list.Count() <= charaIndex))
                return charaList.list.First().id;

            outIsValid = true;
            return charaList.list[charaIndex].id;
        }

        public static CardCharaPackData getCharaPackData(int cardId) {
            var cardData = getCardData(cardId);
            return cardData == null ? null : getCharaPackData(cardData);
        }

        /// <summary>
        /// Here the card's chara.id names a character pack; that pack's CardCharaIds list is what
        /// getCharaList returns.
        /// </summary>
        public static CardCharaPackData getCharaPackData(this CardData cardData) {
            return cardData == null ? null : MAIDataManager.GetInstance().getCardCharaPack(cardData.chara.id);
        }

        public static StringsCollection getCharaList(int cardId) {
            var cardData = getCardData(cardId);
            return cardData == null ? null : getCharaList(cardData);
        }

        public static StringsCollection getCharaList(this CardData cardData) {
            var charaPackData = getCharaPackData(cardData);
            return charaPackData == null ? null : charaPackData.CardCharaIds;
        }

        /// <summary>
        /// Keeps charaId only if it is in the card's list, else takes the first entry. E.g. list
        /// [10, 20] with 30 gives 10, and with 20 gives 20; no list gives 101.
        /// </summary>
        public static int normalizeChara(this CardData cardData, int charaId) {
            var charaList = getCharaList(cardData);
            if ((charaList == null) || (charaList.list.Count() <= 0)) return MAIStatic.NotFoundSafeResourceCharaId;

            return charaList.list.Select(strId => strId.id).Contains(charaId) ? charaId : charaList.list.First().id;
        }

        public static CardCharaData getCharaData(int charaId) { return MAIDataManager.GetInstance().getCardChara(charaId); }

        /// <summary>
        /// A missing character falls back to MAIStatic's map id 3 here, and to its fallback map
        /// name in charaIdToMapStr, so callers still get a value.
        /// </summary>
        public static int charaIdToMapId(int charaId) {
            var charaData = getCharaData(charaId);
            return charaData == null ? MAIStatic.NotFoundSafeResourceMapId : getMapId(charaData);
        }

        public static string charaIdToMapStr(int charaId) {
            var charaData = getCharaData(charaId);
            return charaData == null ? MAIStatic.NotFoundSafeResourceMapStr : getMapStr(charaData);
        }

        /// <summary>
        /// 0 when the character is missing.
        /// </summary>
        public static int charaIdToUniqueId(int charaId) {
            var charaData = getCharaData(charaId);
            return charaData == null ? 0 : charaData.uniqueId;
        }

        public static int getMapId(this CardCharaData charaData) {
            return charaData == null ? MAIStatic.NotFoundSafeResourceMapId : charaData.mapId.id;
        }

        public static string getMapStr(this CardCharaData charaData) {
            return charaData == null ? MAIStatic.NotFoundSafeResourceMapStr : charaData.mapId.str;
        }
    }
}
