/*
 * Rolls a gacha on the server and keeps the drawn cards. PacketRollGacha fills a RollGacha query
 * using the current user in CHUContext. Once the base call reports Done, its proc rejects an empty
 * result, drops cards the local card data does not know, and stores the rest in the user's
 * GachaRollInfo. PacketRollGachaNormal asks for a given number of rolls and sends -1 as the
 * character, while PacketRollGachaBoost always asks for one roll tied to a character.
 */
using AMDaemon;
using CardMaker.Common;

namespace CardMaker.CHU
{
    // --------------------------------------------- //

    [System.Serializable]
    public struct RollGachaRequest : RequestBase
    {
        public long userId;
        public int gachaId;
        public int times;
        public int characterId;

        public string serialize()
        {
            return NetPacketSerialize.toJson<RollGachaRequest>(this);
        }

        public static RollGachaRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<RollGachaRequest>(str);
        }
    }

    [System.Serializable]
    public struct RollGachaResponse : ResponseBase
    {
        /// <summary>
        /// proc checks length separately from the array, so the reply must set a positive length
        /// and a non-null list for the roll to count.
        /// </summary>
        public int length;
        public GameGachaCard[] gameGachaCardList;

        public string serialize()
        {
            return NetPacketSerialize.toJson<RollGachaResponse>(this);
        }

        public static RollGachaResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<RollGachaResponse>(str);
        }
    }

    public class RollGacha : QueryBase
    {
        public const string URL_ = "RollGachaApi";

        public RollGachaRequest request_;
        public RollGachaResponse response_;

        public override string URL
        {
            get { return RollGacha.URL_; }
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

            response_ = RollGachaResponse.deserialize(str);

            return true;
        }
    }

    // --------------------------------------------- //

    public class PacketRollGachaNormal : PacketRollGacha
    {
        public PacketRollGachaNormal(int gachaId, int times)
            : base(gachaId, times, -1)
        {

        }
    }

    public class PacketRollGachaBoost : PacketRollGacha
    {
        /// <summary>
        /// A boost roll is fixed at one draw; the caller picks only the gacha and the character.
        /// </summary>
        public PacketRollGachaBoost(int gachaId, int characterNameId)
            : base(gachaId, 1, characterNameId)
        {

        }
    }

    public abstract class PacketRollGacha : Packet
    {
        public int Count
        {
            get
            {
                // Count reads the raw reply, not the normalized list, so it can be larger than
                // what was stored in GachaRollInfo; it is 0 when the reply has no list.
                var gameGachaCardList = (query_ as RollGacha).response_.gameGachaCardList;
                return gameGachaCardList != null ? gameGachaCardList.Length : 0;
            }
        }

        public GameGachaCard[] Cards
        {
            get
            {
                // This is also the raw, unfiltered array, and it may be null.
                return (query_ as RollGacha).response_.gameGachaCardList;
            }
        }

        public PacketRollGacha(int gachaId, int times, int characterNameId)
        {
            RollGacha createRollGachaQuery = new RollGacha();

            // The user id comes from the shared context rather than a parameter, so a user must
            // already be set there when the packet is built.
            CHUContext context = CHUContext.Instance;

            createRollGachaQuery.request_.userId = context.User.UserID;
            createRollGachaQuery.request_.gachaId = gachaId;
            createRollGachaQuery.request_.times = times;
            createRollGachaQuery.request_.characterId = characterNameId;

            create(createRollGachaQuery);
        }

        public override PacketBase.State proc()
        {
            switch (base.proc())
            {
                case PacketBase.State.Done:
                    {
                        RollGachaResponse response = (query_ as RollGacha).response_;

                        // A Done reply with length 0 or below, or with no card list, is downgraded
                        // to Error and nothing is stored.
                        if (response.length <= 0 || response.gameGachaCardList == null)
                        {
                            state_ = PacketBase.State.Error;
                        }
                        else
                        {
                            // Filtering happens before storing, so every card stored here has
                            // local card data.
                            GameGachaCard[] normalizedCards = NormalizeRollGachaCard(response.gameGachaCardList);
                            CHUContext.Instance.User.GachaRollInfo.setGachaCard(normalizedCards);
                        }
                    }

                    break;

                case PacketBase.State.Error:
                    break;
            }

            return state_;
        }

        /// <summary>
        /// Keeps, in order, each card whose cardId the data manager can resolve. For example, three
        /// cards where only the middle one is unknown give a two-element array of the first and
        /// third. Null or empty input gives a new empty array, never null.
        /// </summary>
        public static GameGachaCard[] NormalizeRollGachaCard(GameGachaCard[] srcCardList)
        {
            if (srcCardList == null || srcCardList.Length <= 0)
            {
                return new GameGachaCard[0];
            }

            // The buffer starts at full size and is shrunk to count at the end, so a list with no
            // known cards comes back as an empty array.
            GameGachaCard[] destCardList = new GameGachaCard[srcCardList.Length];
            CHUDataManager dataManager = CommonContext.Instance.CHUDataManager;

            int count = 0;

            for (int i = 0; i < srcCardList.Length; i++)
            {
                ChuniStudio.CardData cardData = dataManager.getCard(srcCardList[i].cardId);
                if (cardData == null)
                {
                    continue;
                }

                destCardList[count] = srcCardList[i];

                count++;
            }

            System.Array.Resize<GameGachaCard>(ref destCardList, count);
            return destCardList;
        }
    }
}
