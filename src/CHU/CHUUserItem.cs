/*
 * Wraps one server UserItem (kind, ID, stock, valid flag) and records whether it was changed.
 * Presents are created with stock 1 and the soul ticket with stock 0; stock changes ignore
 * negative amounts and saturate at int.MaxValue or at zero. Only the soul ticket has a maximum:
 * the stored stock may exceed it, but StockCunst and getPacketUserItem cap the values they return.
 */
using UnityEngine;
using CardMaker.CHU.DB;
using CardMaker.Common;

namespace CardMaker.CHU {

    /// <summary>
    /// ユーザーのアイテムデータ
    /// </summary>
    public class CHUUserItem {

        /// <summary>
        /// アイテムの数が変わってたらtrue
        /// </summary>
        private bool isChanged_ = false;

        /// <summary>
        /// ユーザのアイテムデータ
        /// </summary>
        private UserItem userItem_ = new UserItem();

        /// <summary>
        /// デフォルトコンストラクタ
        /// </summary>
        public CHUUserItem() {
        }

        /// <summary>
        /// UserItemから、初期化
        /// </summary>
        /// <param name="userItem"></param>
        public CHUUserItem(UserItem userItem) {
            if (userItem == null) {
                return;
            }
            userItem_ = userItem.Clone();
        }

        public CHUUserItem Clone() {
            // MemberwiseClone copies the changed flag; the inner UserItem is then replaced by its
            // own Clone() so the two wrappers do not share one object.
            CHUUserItem result = (CHUUserItem)MemberwiseClone();
            result.userItem_ = result.userItem_.Clone();
            return result;
        }

        public void setAsNewGetCharacter(int id) {
            setAsNewPresent(id);
        }

        public void setAsNewGetTrophy(int id) {
            setAsNewPresent(id);
        }
        private void setAsNewPresent(int id) {
            userItem_.itemKind = (int)PacketDefine.ITEMKIND.PRESENT;
            userItem_.itemId = id;
            userItem_.stock = 1;
            userItem_.isValid = true;
            // Every method that sets kind or stock marks the item as changed; only clearChanged
            // resets the flag.
            setChanged();
        }

        public void setAsSoulCreate() {
            userItem_.itemKind = (int)PacketDefine.ITEMKIND.TICKET;
            userItem_.itemId = CHUStatic.ItemIdSoul;
            userItem_.stock = 0;
            userItem_.isValid = true;
            setChanged();
        }

        public PacketDefine.ITEMKIND Kind {
            get { return (PacketDefine.ITEMKIND)userItem_.itemKind; }
        }

        public int ID {
            get { return userItem_.itemId; }
        }

        public int StockCunst {
            get {
                int max = getMaxStock();
                // A negative maximum means no limit, so the stored stock is returned as is.
                if (max < 0) {
                    return userItem_.stock;
                }
                return (userItem_.stock > max) ? max : userItem_.stock;
            }
        }

        public int StockReal {
            get { return userItem_.stock; }
        }

        private void setChanged() {
            isChanged_ = true;
        }

        public void clearChanged() {
            isChanged_ = false;
        }

        public bool IsChanged {
            get { return isChanged_; }
        }

        public void addStock(int addVal) {
            // Negative amounts are ignored rather than treated as removal.
            if (addVal < 0) {
                return;
            }
            userItem_.stock = Utility.addClamped(userItem_.stock, addVal, int.MaxValue);
            setChanged();
        }

        public void removeStock(int removeVal) {
            if (removeVal < 0) {
                return;
            }
            // Removal stops at zero; for example a stock of 3 minus 4 gives 0.
            userItem_.stock = Mathf.Max(0, userItem_.stock - removeVal);
            setChanged();
        }

        /// <summary>
        /// アイテムをパケットの書式で取得
        /// StockCunstで保持
        /// </summary>
        /// <returns></returns>
        public UserItem getPacketUserItem() {
            UserItem sendItem = userItem_.Clone();

            // 上限がある場合は上限で切り詰める
            int max = getMaxStock();
            if (max >= 0) {
                // Caps only the copy; for example a stored stock of 12 against a maximum of 10
                // sends 10 while 12 stays stored.
                if (sendItem.stock > max) {
                    sendItem.stock = max;
                }
            }

            return sendItem;
        }

        public int getMaxStock() {
            // Only the soul ticket has a limit; every other kind or ID returns -1.
            switch (Kind) {
            case PacketDefine.ITEMKIND.TICKET:
                if (ID == CHUStatic.ItemIdSoul) {
                    return GamePointIDEnum.getRealMax(GamePointID.MaxSoul);
                }
                break;
            }
            return -1;
        }
    }
}
