/*
 * Saves the outcome of a gacha session to the server and records which cards are queued to print.
 * PacketUpsertUserGacha snapshots the user's changed items and wraps user data, gacha state, drawn
 * cards and those items in a CMUpsertUserGacha. It sends this through an UpsertUserGacha query. On
 * return code 1 it clears the change marks on exactly the snapshotted items and hands the returned
 * print states to the user's GachaRollInfo; every other code makes the packet fail.
 * NormalizePrintState filters print states by known card data, in the same way gacha cards are
 * filtered.
 */
using System;
using System.Linq;

using AMDaemon;
using AMDaemon.Allnet;
using CardMaker.Common;

namespace CardMaker.CHU
{
    // --------------------------------------------- //

    [Serializable]
    public class CMUpsertUserGacha
    {
        public UserData userData;
        public UserGacha userGacha;
        /// <summary>
        /// userCharacterList, userCardList and the two isNew strings are not set by this
        /// constructor.
        /// </summary>
        public System.Object[] userCharacterList;
        public System.Object[] userCardList;
        public GameGachaCard[] gameGachaCardList;
        public UserItem[] userItemList;
        public string isNewCharacterList;
        public string isNewCardList;

        public CMUpsertUserGacha(CHUUser user, CHUUserGacha chuUserGacha, GameGachaCard[] gameGachaCards, CHUUserItem[] changedItemList)
        {
            // If the user, the gacha state or the card list is null, the constructor returns
            // before setting anything, leaving every field at its default.
            if (user == null | chuUserGacha == null || gameGachaCards == null)
            {
                return;
            }

            user.Data.copyTo(out userData);
            chuUserGacha.copyTo(out userGacha);

            // The card array is stored by reference, not copied.
            this.gameGachaCardList = gameGachaCards;

            // This builds one UserItem per changed item, in the same order, each converted with
            // getPacketUserItem.
            this.userItemList = new UserItem[changedItemList.Count()];
            int count = 0;
            foreach (var item in changedItemList)
            {
                this.userItemList[count] = item.getPacketUserItem();
                count++;
            }
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson<CMUpsertUserGacha>(this);
        }

        public static CMUpsertUserGacha deserialize(string str)
        {
            return NetPacketSerialize.fromJson<CMUpsertUserGacha>(str);
        }
    }

    // --------------------------------------------- //

    [System.Serializable]
    public class UserCardPrintState
    {
        public int orderId;
        public bool hasCompleted;
        public string limitDate;
        public int placeId;
        public int cardId;
        public int gachaId;

        public UserCardPrintState Clone()
        {
            // MemberwiseClone gives a shallow copy; since every field is a value type or a string,
            // the copy shares nothing that can be changed.
            return (UserCardPrintState)this.MemberwiseClone();
        }
    }

    [System.Serializable]
    public struct UpsertUserGachaRequest : RequestBase
    {
        public long userId;
        public int gachaId;
        public int gachaCnt;
        public int placeId;
        public string clientId;
        public string playDate;
        /// <summary>
        /// Set from the isBoost flag passed to PacketUpsertUserGacha.
        /// </summary>
        public bool isCeiling;
        public CMUpsertUserGacha cmUpsertUserGacha;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserGachaRequest>(this);
        }

        public static UpsertUserGachaRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserGachaRequest>(str);
        }
    }

    [System.Serializable]
    public struct UpsertUserGachaResponse : ResponseBase
    {
        public int returnCode;
        public string apiName;
        public UserCardPrintState[] userCardPrintStateList;

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserGachaResponse>(this);
        }

        public static UpsertUserGachaResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserGachaResponse>(str);
        }
    }

    // --------------------------------------------- //

    public class UpsertUserGacha : QueryBase
    {
        public const string URL_ = "CMUpsertUserGachaApi";

        public UpsertUserGachaRequest request_;
        public UpsertUserGachaResponse response_;

        public override string URL
        {
            get { return UpsertUserGacha.URL_; }
        }

        public override long UserID
        {
            get { return request_.userId; }
        }

        public override RequestBase Request
        {
            get { return request_; }
        }

        public override ResponseBase Response
        {
            get { return response_; }
        }

        public override bool setResponse(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }

            response_ = UpsertUserGachaResponse.deserialize(str);

            return true;
        }
    }

    public class PacketUpsertUserGacha : Packet
    {
        /// <summary>
        /// These are the items that were marked changed when the packet was built. Only these are
        /// cleared on success, so items changed afterwards keep their mark for a later save.
        /// </summary>
        CHUUserItem[] changedItemList_;

        /// <summary>
        /// 更新用プロトコルの作成
        /// </summary>
        public PacketUpsertUserGacha(CHUUser user, CHUUserGacha userGacha, int gachaCount, GameGachaCard[] gameGachaCards, bool isBoost)
        {
            // CMUpsertUserGacha gives up on a null card list, so null is replaced by an empty
            // array to keep the user data and items in the request.
            if (gameGachaCards == null)
            {
                gameGachaCards = new GameGachaCard[0];
            }

            UpsertUserGacha upsertUserGacha = new UpsertUserGacha();
            upsertUserGacha.request_.userId = user.UserID;
            upsertUserGacha.request_.gachaId = userGacha.ID;
            upsertUserGacha.request_.placeId = (int)Auth.LocationId;
            upsertUserGacha.request_.gachaCnt = gachaCount;
            upsertUserGacha.request_.clientId = AMDaemon.System.KeychipId.ShortValue;
            upsertUserGacha.request_.playDate = NetPacketUtil.toLogDateString(user.PlayDate, 7);
            upsertUserGacha.request_.isCeiling = isBoost;

            // The snapshot is taken before the payload is built, and the same array feeds both the
            // request and the later clearing, so what is sent and what is cleared match.
            changedItemList_ = createChangedItemList(user);
            upsertUserGacha.request_.cmUpsertUserGacha = new CMUpsertUserGacha(user, userGacha, gameGachaCards, changedItemList_);

            create(upsertUserGacha);
        }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case PacketBase.State.Done:
                    {
                        UpsertUserGachaResponse response = (query_ as UpsertUserGacha).response_;

                        // Only 1 counts as success; 0, 190, 212 and any other code all end in
                        // Error and leave the change marks and print states as they were.
                        switch (response.returnCode)
                        {
                            case 0:
                            case 190:
                            case 212:
                                state_ = PacketBase.State.Error;
                                break;

                            case 1:
                                // Marks are cleared only after the server accepted the save, so a
                                // failed save leaves them set.
                                clearChangeByUpdateItems();
                                CHUContext.Instance.User.GachaRollInfo.setPrintState(response.userCardPrintStateList);
                                break;

                            default:
                                state_ = PacketBase.State.Error;
                                break;
                        }
                    }

                    break;

                case PacketBase.State.Error:
                    break;
            }

            return state_;
        }

        private CHUUserItem[] createChangedItemList(CHUUser user)
        {
            // The result is a fresh array, so later changes to HasItemList do not change which
            // items are cleared.
            return user.HasItemList.Where((CHUUserItem item) => { return item.IsChanged; }).ToArray();
        }

        private void clearChangeByUpdateItems()
        {
            if (changedItemList_ == null)
            {
                return;
            }

            foreach (CHUUserItem item in changedItemList_)
            {
                item.clearChanged();
            }

            // Dropping the list makes a second call do nothing.
            changedItemList_ = null;
        }

        /// <summary>
        /// Keeps, in order, each print state whose cardId has local card data, and returns a new
        /// empty array for null or empty input. For example, states for cards A, unknown and B give
        /// [A, B].
        /// </summary>
        public static UserCardPrintState[] NormalizePrintState(UserCardPrintState[] srcPrintState)
        {
            if (srcPrintState == null || srcPrintState.Length <= 0)
            {
                return new UserCardPrintState[0];
            }

            UserCardPrintState[] destPrintStateList = new UserCardPrintState[srcPrintState.Length];
            CHUDataManager dataManager = CommonContext.Instance.CHUDataManager;

            int count = 0;

            for (int i = 0; i < srcPrintState.Length; i++)
            {
                ChuniStudio.CardData cardData = dataManager.getCard(srcPrintState[i].cardId);
                if (cardData == null)
                {
                    continue;
                }

                destPrintStateList[count] = srcPrintState[i];

                count++;
            }

            System.Array.Resize<UserCardPrintState>(ref destPrintStateList, count);
            return destPrintStateList;
        }
    }
}
