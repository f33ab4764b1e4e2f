/*
 * Sends a select-gacha upsert in one of two forms and, on success, clears the change flags of the
 * user's cards and characters. The single-gacha constructor uses convert type 1. It sends the
 * user's card and character lists and one log entry that pairs the gacha's own UseSelectPoint with
 * the chosen card. The array constructor uses convert type 2. It sends empty card and character
 * lists and one log entry per gacha, taken from two parallel point arrays. Both paths finish in
 * initialize, which builds and creates the query, and proc then reads the return code.
 */
using System.Collections.Generic;
using CardMaker.Common;

namespace CardMaker
{
    namespace MU3
    {
        public class PacketUpsertUserSelectGacha : Packet
        {
            private MU3User user_;
            /// <summary>
            /// The value is 1 for a card choice on one gacha and 2 for point conversion over
            /// several; initialize switches on it twice.
            /// </summary>
            private int convertType_;
            private MU3UserGacha[] gachas_;
            private int[] numUseSelectPoints_;
            private int[] numConvertPoints_;
            private int card_;

            public PacketUpsertUserSelectGacha(MU3User user, MU3UserGacha[] gachas,
                                               int[] numUseSelectPoints, int[] numConvertPoints)
            {
                // On bad input the constructor returns before initialize, so no query is created
                // and user_ and the arrays stay unset.
                if (gachas == null || numUseSelectPoints == null || numConvertPoints == null)
                {
                    state_ = State.Error;
                    return;
                }

                // The three arrays are parallel, so index i of each describes the same gacha.
                // Empty arrays of equal length pass this check and produce an empty log list.
                if (gachas.Length != numUseSelectPoints.Length || gachas.Length != numConvertPoints.Length)
                {
                    state_ = State.Error;
                    return;
                }

                user_ = user;
                convertType_ = 2;
                gachas_ = gachas;
                numUseSelectPoints_ = numUseSelectPoints;
                numConvertPoints_ = numConvertPoints;
                card_ = 0;
                initialize();
            }

            /// <summary>
            /// No checks are made here; the card id becomes the convertItem of the single log
            /// entry.
            /// </summary>
            public PacketUpsertUserSelectGacha(MU3User user, MU3UserGacha gacha, int card)
            {
                user_ = user;
                convertType_ = 1;
                gachas_ = new MU3UserGacha[] { gacha };
                numUseSelectPoints_ = null;
                numConvertPoints_ = null;
                card_ = card;
                initialize();
            }

            private void initialize()
            {
                UserData userData = new UserData();
                user_.Data.copyTo(userData);

                CMUpsertUserSelectGacha sup = new CMUpsertUserSelectGacha();
                sup.userData = new UserData[] { userData };
                switch (convertType_)
                {
                    case 1:
                        PacketUpsertUserAll.getUserCards(out sup.userCardList, out sup.isNewCardList, user_);
                        PacketUpsertUserAll.getUserCharacters(out sup.userCharacterList, out sup.isNewCharacterList, user_);
                        break;
                    case 2:
                        // Type 2 sends empty lists and empty new-flag strings rather than null.
                        sup.userCharacterList = new UserCharacter[0];
                        sup.userCardList = new UserCard[0];
                        sup.isNewCharacterList = string.Empty;
                        sup.isNewCardList = string.Empty;
                        break;
                }

                // Sized to gachas_.Length, which is 1 in the single-gacha form, so index 0 is the
                // only slot in type 1.
                SelectGachaLog[] selectGachaLogList = new SelectGachaLog[gachas_.Length];
                switch (convertType_)
                {
                    case 1:
                        selectGachaLogList[0] = new SelectGachaLog()
                        {
                            gachaId = gachas_[0].ID,
                            useSelectPoint = gachas_[0].UseSelectPoint,
                            convertType = convertType_,
                            convertItem = card_
                        };

                        break;
                    case 2:
                        // For example, two gachas with numUseSelectPoints {3,5} and
                        // numConvertPoints {1,0} give the entries (first ID,3,2,1) and (second
                        // ID,5,2,0).
                        for (int i = 0; i < gachas_.Length; ++i)
                        {
                            selectGachaLogList[i] = new SelectGachaLog()
                            {
                                gachaId = gachas_[i].ID,
                                useSelectPoint = numUseSelectPoints_[i],
                                convertType = convertType_,
                                convertItem = numConvertPoints_[i]
                            };
                        }
                        break;
                }

                UpsertUserSelectGacha query = new UpsertUserSelectGacha();
                query.request_.regionId = AMDaemon.Allnet.Auth.RegionCode;
                query.request_.userId = user_.UserID;
                query.request_.placeId = (int)AMDaemon.Allnet.Auth.LocationId;
                query.request_.clientId = AMDaemon.System.KeychipId.ShortValue;
                // playDate comes from the user's stored play log date, not from the current time.
                query.request_.playDate = user_.PlayLogDateString;
                query.request_.cmUpsertUserSelectGacha = sup;
                query.request_.selectGachaLogList = selectGachaLogList;

                create(query);
            }

            public override PacketBase.State proc()
            {
                switch (procImpl())
                {
                    case State.Done:
                        UpsertUserSelectGachaResponse resp = (query_ as UpsertUserSelectGacha).response_;
                        switch (resp.returnCode)
                        {
                            case 1://正常終了
                                clearFlags();
                                break;
                            // Code 120 falls through to default and ends in Error.
                            case 120://ユーザー不明エラー
                            default://失敗
                                state_ = State.Error;
                                break;
                        }
                        break;
                    case State.Error:
                        break;
                }

                return state_;
            }

            /// <summary>
            /// Runs only after return code 1, for either convert type, and resets each entry whose
            /// IsChanged is true.
            /// </summary>
            void clearFlags()
            {
                List<MU3UserCard> cards = user_.Cards;
                for (int i = 0; i < cards.Count; ++i)
                {
                    if (cards[i].IsChanged)
                        cards[i].clearFlags();
                }

                List<MU3UserCharacter> characters = user_.Characters;
                for (int i = 0; i < characters.Count; ++i)
                {
                    if (characters[i].IsChanged)
                        characters[i].clearFlags();
                }
            }
        }
    }
}
