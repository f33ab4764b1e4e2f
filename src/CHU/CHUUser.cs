/*
 * Holds one logged-in user's state for a card-making session: identity, server data, characters,
 * items, gacha history, printed card IDs and recovery prints. Characters, items and gacha records
 * are kept sorted (items by kind, then ID) so lookups can binary-search them, and every method
 * that adds or replaces entries re-sorts. Souls exist twice: the real stock on the soul ticket
 * item, and a display count that the ForDisp methods raise separately and that is reset from the
 * real stock whenever the item list is replaced. Credit payment and its logging go through the
 * shared AM manager.
 */
using System;
using System.Collections.Generic;
using CardMaker.CHU.DB;
using CardMaker.Common;

namespace CardMaker.CHU {

    /// <summary>
    /// UserDataを包含するユーザー情報
    /// </summary>
    public class CHUUser {

        public enum PayType {
            Gacha,
        }

        private long userId_                                    = 0;
        private string dorbetorIdAuthKey_                          = string.Empty;
        private CHUUserPreview preview_                        = new CHUUserPreview();
        private CHUUserData data_                              = new CHUUserData();
        private DateTime playDate_                             = new DateTime();
        private List<CHUUserCharacter> characters_             = new List<CHUUserCharacter>();

        /* itemはソウルのみのつもり。じゃないので、リスト化 */
        private List<CHUUserItem> hasItemList_                 = new List<CHUUserItem>(); 

        private List<CHUUserGacha> userGacha_                  = new List<CHUUserGacha>();
        private CHUGachaRollInfo gachaRollInfo_                = new CHUGachaRollInfo();
        private CHURecoveryPrintInfo recoveryInfo_             = new CHURecoveryPrintInfo();

        // 印刷済みカードID
        private HashSet<int> printedCards_                     = new HashSet<int>();

        public long UserID {
            get { return userId_; }
            set { userId_ = value; }
        }

        public uint AimeID {
            // Takes the low 32 bits of the user ID; for example a user ID of 0x100000005 gives 5.
            get { return (uint)(userId_ & 0xFFFFFFFFL); }
        }

        public string DorbetorIdAuthKey {
            get { return dorbetorIdAuthKey_; }
            set { dorbetorIdAuthKey_ = value; }
        }

        public CHUStatic.LoginStatus LoginStatus {
            get;set;
        }

        public CHUUserPreview Preview {
            get { return preview_; }
        }

        public CHUUserData Data {
            get { return data_; }
        }

        public CHUGachaRollInfo GachaRollInfo {
            get { return gachaRollInfo_; }
        }

        public DateTime PlayDate {
            get { return playDate_; }
            set { playDate_ = value; }
        }

        public List<CHUUserCharacter> Characters {
            get { return characters_; }
            set {
                characters_ = value;
                if (characters_ != null) {
                    // Sorting by ID keeps the binary search in hasUserCharaInHasList valid; a null
                    // list is stored without sorting.
                    characters_.Sort(compCharacterId);
                }
            }
        }

        public List<CHUUserItem> HasItemList {
            get { return hasItemList_; }
            set {
                hasItemList_ = value;
                if (hasItemList_ != null) {
                    // Items must stay ordered by kind, then ID, to match the comparison
                    // getUserItem searches with.
                    hasItemList_.Sort(compItemId);
                    // Resets the display soul count to the real stock of the new list; if the list
                    // holds no soul ticket, getUserItemSoul adds one with stock 0.
                    initSoulNumForDisp();
                }
            }
        }
        private void AddHasItemList(CHUUserItem userItem) {
            if (userItem == null) {
                return;
            }
            HasItemList.Add(userItem);
            // Re-sorting after each add keeps the binary search in getUserItem correct.
            HasItemList.Sort(compItemId);
        }

        /// <summary>
        /// すでに印刷したカードのリストを設定
        /// </summary>
        /// <param name="printedCards">印刷済みリスト</param>
        public void SetHasPrintedCard(IEnumerable<int> printedCards) {
            // Replaces the whole set; duplicate IDs in the input collapse to one entry.
            printedCards_ = new HashSet<int>(printedCards);
        }

        /// <summary>
        /// すでに印刷したカードのリストに追加
        /// </summary>
        /// <param name="printedCards">印刷済みリスト</param>
        public void AddHasPrintedCard(IEnumerable<int> printedCards) {
            printedCards_.UnionWith(printedCards);
        }

        /// <summary>
        /// すでに印刷したカードのリストに追加
        /// </summary>
        /// <param name="cardId">明示されたカードID</param>
        public void AddHasPrintedCard(int cardId) {
            printedCards_.Add(cardId);
        }

        public int Credit {
            get { return ContextBase<CommonContext>.Instance.AMManager.Credit.Count; }
        }

        public UserEmoney UserEmoney {
            // With no user data a fresh UserEmoney is returned, and setting the value does
            // nothing.
            get { return ((data_ != null) ? data_.UserEmoney : new UserEmoney()); }
            set {
                if (data_ != null) {
                    data_.UserEmoney = value;
                }
            }
        }

        /// <summary>
        /// プレイ時刻の修正
        /// </summary>
        public void updatePlayDate() {
            playDate_ = NetPacketUtil.LocalNow;
        }

        public bool ExistsRecoveryPrint() {
            return RecoveryPrintInfo.existsRecoveryPrint();
        }

        public CHURecoveryPrintInfo RecoveryPrintInfo {
            get { return recoveryInfo_; }
        }

        public bool IsLogined {
            get {
                // Only the Success status counts as logged in.
                return (this.LoginStatus == CHUStatic.LoginStatus.Success) ? true : false;
            }
        }

        public bool isPrintedCard(int cardId) {
            return printedCards_.Contains(cardId);
        }

        /// <summary>
        /// A card counts as owned when its character is already in the character list or is waiting
        /// as a present item.
        /// </summary>
        public bool hasUserCharaByCard(int cardId) {
            if (hasUserCharaInHasList(cardId)) {
                return true;
            }
            if (hasUserCharaInPresent(cardId)) {
                return true;
            }
            return false;
        }

        private bool hasUserCharaInHasList(int cardId) {
            int charaId = CommonContext.Instance.CHUDataManager.CardIdToCharaId(cardId);
            // Characters are matched by ID; a non-negative index from the search is taken as
            // found.
            int pivoit = Search.binarySearchIndex<CHUUserCharacter, int>(
                characters_, charaId, (CHUUserCharacter charater, int charaId_arg) => {
                    return charater.ID - charaId_arg;
                }
            );
            return (0 <= pivoit);
        }

        private bool hasUserCharaInPresent(int cardId) {
            int charaId = CommonContext.Instance.CHUDataManager.CardIdToCharaPresentId(cardId);
            // The card is mapped to a present ID and looked up under the PRESENT kind.
            CHUUserItem userItem = getUserItem(PacketDefine.ITEMKIND.PRESENT, charaId);
            return (userItem != null) ? true : false;
        }

        public void createUserCharaByCard(int cardId) {
            // Nothing is created when the character is already owned, so repeated calls add at
            // most one present.
            if (hasUserCharaByCard(cardId)) {
                return;
            }
            int charaPresentId = CommonContext.Instance.CHUDataManager.CardIdToCharaPresentId(cardId);
            // A negative present ID means the card maps to no character present, so no item is
            // added.
            if (charaPresentId < 0) {
                return;
            }
            CHUUserItem userItem = new CHUUserItem();
            userItem.setAsNewGetCharacter(charaPresentId);
            AddHasItemList(userItem);
        }

        public void createUserGacha(int gachaId) {
            // One record per gacha ID is kept; an existing record is left untouched.
            if (getUserGacha(gachaId) != null) {
                return;
            }
            CHUUserGacha userGacha = new CHUUserGacha(gachaId);
            userGacha_.Add(userGacha);
            userGacha_.Sort(compGachaId);
        }

        public CHUUserGacha getUserGacha(int gachaId) {
            int pivot = Search.binarySearchIndex<CHUUserGacha, int>(
                userGacha_, gachaId, (CHUUserGacha userGacha, int id)=> {
                    return userGacha.ID - id;
                }
            );
            if (0 <= pivot) {
                return userGacha_[pivot];
            }
            return null; // 見つからなかった
        }

        public List<CHUUserGacha> getUserGachaAll() {
            return userGacha_;
        }

        public void setUserGachaList(List<CHUUserGacha> value) {
            userGacha_ = value;
            // A null list is swapped for an empty one so later searches and adds have a list to
            // work on.
            if (userGacha_ == null) {
                userGacha_ = new List<CHUUserGacha>();
            }
            userGacha_.Sort(compGachaId);
        }

        private CHUUserItem getUserItem(PacketDefine.ITEMKIND kind, int id) {
            int pivot = Search.binarySearchIndex<CHUUserItem, int>(
                HasItemList, id, (CHUUserItem userItem, int itemId) => {
                    // Orders by kind first and by ID within a kind, the same order compItemId
                    // sorts by, so one search matches both kind and ID.
                    if (userItem.Kind != kind) {
                        return (int)userItem.Kind - (int)kind;
                    }
                    return userItem.ID - itemId;
                }
            );
            if (0 <= pivot) {
                return HasItemList[pivot];
            }
            return null; // 見つからなかった
        }

        public CHUUserItem getUserItemSoul() {
            // A missing soul ticket is created with stock 0 and added, so callers always get an
            // item and the list gains it only once.
            CHUUserItem userItem = getUserItem(PacketDefine.ITEMKIND.TICKET, CHUStatic.ItemIdSoul);
            if (userItem == null) {
                userItem = new CHUUserItem();
                userItem.setAsSoulCreate();
                AddHasItemList(userItem);
            }
            return userItem;
        }

        public void createNewTrophyPresentIfNotHave(int trophyPresentId) {
            CHUUserItem userItem = getUserItem(PacketDefine.ITEMKIND.PRESENT, trophyPresentId);
            if (userItem != null) {
                return;
            }
            userItem = new CHUUserItem();
            userItem.setAsNewGetTrophy(trophyPresentId);
            AddHasItemList(userItem);
        }

        /// <summary>
        /// 指定クレジット枚数で支払い可能かどうか
        /// </summary>
        /// <param name="count">クレジット枚数</param>
        /// <returns>可能な場合はtrue、できない場合はfalse</returns>
        public bool isEnoughCredit(int count) {
            return CommonContext.Instance.AMManager.Credit.isGameCostEnough(
                CardMaker.Common.AM.Credit.GameCost.Credit1, count
            );
        }

        public bool consumeCredit(int count, PayType type) {
            var amManager = CommonContext.Instance.AMManager;
            // Bookkeeping and gacha accounting are recorded only when the payment succeeds.
            bool result = amManager.Credit.payGameCost(CardMaker.Common.AM.Credit.GameCost.Credit1, count);
            if (result) {
                amManager.Backup.Bookkeep.addUseCredit(CommonStatic.Game.Chunithm, (uint)count);
                amManager.Accounting.logGachaChuni(count);
            } else {
                /* 支払いに失敗したのでログを取らない */
            }
            return result;
        }

        public int getSoulNumReal() {
            return getUserItemSoul().StockReal;
        }

        public void addDuplicateBonusReal() {
            // A duplicate card adds 1 soul to the real stock; the display count is raised
            // separately by addDuplicateBonusForDisp.
            getUserItemSoul().addStock(1);
        }

        public void addDuplicateBonusForDisp() {
            soulNumForDisp_ += 1;
        }

        public void addEcoBonusReal() {
            // The eco bonus is 4 souls; removeEcoBonusReal takes the same 4 back, stopping at
            // zero.
            getUserItemSoul().addStock(4);
        }

        public void addEcoBonusForDisp() {
            soulNumForDisp_ += 4;
        }

        public void removeEcoBonusReal() {
            getUserItemSoul().removeStock(4);
        }

        private void initSoulNumForDisp() {
            soulNumForDisp_ = getUserItemSoul().StockReal;
        }

        public int getSoulNumForDisp() {
            // The display count is capped at the soul maximum before being returned.
            return calcClampSoulDispNum(soulNumForDisp_);
        }

        public int getSoulNumForDispIfNoPrint(int noPrintNum) {
            // Adds 4 souls per unprinted card; for example a display count of 10 with 2 unprinted
            // cards gives 18, which is then capped at the soul maximum.
            int result = soulNumForDisp_ + noPrintNum * 4;
            return calcClampSoulDispNum(result);
        }

        private int calcClampSoulDispNum(int srcVal) {
            int max = getUserItemSoul().getMaxStock();
            // A negative maximum means the item has no limit, so the value passes through
            // unchanged.
            if (max < 0) {
                return srcVal;
            }
            return (srcVal > max) ? max : srcVal;
        }

        public int getMedalNumReal() {
            return data_.MedalReal;
        }

        public void addMedalReal() {
            data_.addMedal_sub(+1);
        }

        public void logPrintStart() {
            ContextBase<CommonContext>.Instance.AMManager.Accounting.logPrintStart(0, 1);
        }

        public void logEcoBonus(int count) {
            var amManager = ContextBase<CommonContext>.Instance.AMManager;
            amManager.Accounting.logEcoBonusChuni(count);
            // Accounting receives the count as given; the bookkeeping call gets it floored at zero
            // because it takes an unsigned value.
            if (count < 0) {
                count = 0;
            }
            amManager.Backup.Bookkeep.addEcoBonusNum(
                CommonStatic.Game.Chunithm,
                (uint)count,
                true,
                false);
        }

        /// <summary>
        /// Display soul count, kept apart from the real stock; it changes only through the ForDisp
        /// methods, initSoulNumForDisp and clear.
        /// </summary>
        private int soulNumForDisp_ = 0;

        public void clear() {
            // Only the ID, auth key and display soul count are reset; lists, user data, login
            // status and printed cards keep their contents.
            userId_ = 0;
            dorbetorIdAuthKey_ = string.Empty;
            soulNumForDisp_ = 0;
        }

        private static int compCharacterId(CHUUserCharacter x0, CHUUserCharacter x1) {
            return x0.ID - x1.ID;
        }
        private static int compItemId(CHUUserItem x0, CHUUserItem x1) {
            // Kind decides the order first; ID only breaks ties within the same kind.
            if (x0.Kind != x1.Kind) {
                return (int)x0.Kind - (int)x1.Kind;
            }
            return x0.ID - x1.ID;
        }
        private static int compGachaId(CHUUserGacha x0, CHUUserGacha x1) {
            return x0.ID - x1.ID;
        }
    }
}
