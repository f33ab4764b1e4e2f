/*
 * Uploads the user's changed data to the server in a single upsert request, and provides helpers
 * that other upsert packets also use. One constructor sends every changed card, character and
 * item. The other sends one card named by a print-queue query, that card's character and all
 * changed items. Each list comes with a string holding one flag character per entry. After a
 * return code of 1, proc clears the change flags, but only on entries that appear in the request
 * that was sent.
 */
using System.Text;
using UnityEngine;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using AMDaemon.Allnet;
using static AMDaemon.System;

namespace CardMaker.MU3
{
    public class PacketUpsertUserAll : Packet
    {
        private readonly MU3User user_;

        public PacketUpsertUserAll(MU3User user)
        {
            user_ = user;
            var userDatum = new UserData();
            user_.Data.copyTo(userDatum);

            var userAll = new UserAll();
            userAll.userData = new UserData[] { userDatum };
            userAll.userActivityList = new UserActivity[0];

            // The lists are gathered here in the constructor, so the request reflects the user's
            // change flags at construction time.
            PacketUpsertUserAll.getUserCards(out userAll.userCardList, out userAll.isNewCardList, user_);
            PacketUpsertUserAll.getUserCharacters(out userAll.userCharacterList, out userAll.isNewCharacterList, user_);
            PacketUpsertUserAll.getUserItems(out userAll.userItemList, out userAll.isNewItemList, user_);

            var query = new UpsertUserAll();
            query.request_.regionId = Auth.RegionCode;
            query.request_.placeId = Auth.LocationId;
            query.request_.clientId = KeychipId.ShortValue;
            query.request_.accessCode = user_.AccessCode;
            query.request_.userId = user_.UserID;
            query.request_.cmUpsertUserAll = userAll;

            create(query);
        }

        /// <summary>
        /// Builds an upsert for a single card. The card is looked up by the query's card id, and
        /// its dates may be updated before it is copied.
        /// </summary>
        public PacketUpsertUserAll(MU3User user, MU3PrintQueue.MU3Query query)
        {
            user_ = user;
            var userDatum = new UserData();
            user.Data.copyTo(userDatum);

            var card = user_.getCard(query.cardId_, false);
            // When query.check passes for 4096, KaikaDate is set to the current local time. The
            // same test with 8192 sets ChoKaikaDate. Both can apply to one query.
            if (query.check(4096)) {
                card.KaikaDate = NetPacketUtil.LocalNow;
            }
            if (query.check(8192)) {
                card.ChoKaikaDate = NetPacketUtil.LocalNow;
            }
            var userCard = new UserCard[] { new UserCard() };
            card.copyTo(userCard[0]);

            var userAll = new UserAll();
            userAll.userData = new UserData[] { userDatum };
            userAll.userActivityList = new UserActivity[0];
            userAll.userCardList = userCard;
            // The single card's flag is "1" when it is newly created and "0" otherwise, matching
            // the one-entry card list.
            if (card.IsCreated) {
                userAll.isNewCardList = "1";
            } else {
                userAll.isNewCardList = "0";
            }

            // Only the printed card's own character is considered here, through the overload that
            // takes a card.
            PacketUpsertUserAll.getUserCharacters(out userAll.userCharacterList, out userAll.isNewCharacterList, user_, card);
            PacketUpsertUserAll.getUserItems(out userAll.userItemList, out userAll.isNewItemList, user_);

            var impl = new UpsertUserAll();
            impl.request_.regionId = Auth.RegionCode;
            impl.request_.placeId = Auth.LocationId;
            impl.request_.clientId = KeychipId.ShortValue;
            impl.request_.accessCode = user_.AccessCode;
            impl.request_.userId = user_.UserID;
            impl.request_.cmUpsertUserAll = userAll;

            create(impl);
        }

        /// <summary>
        /// Builds the array of changed cards and a matching flag string. The first loop counts
        /// changed cards to size the array exactly, and the second loop fills it in the user's list
        /// order. For each copied card, '1' is appended for a created card and '0' for any other.
        /// </summary>
        public static void getUserCards(out UserCard[] userCards, out string flags, MU3User user)
        {
            var flagsBuilder = MU3Context.StringBuilder;
            var cards = user.Cards;
            var numUpdated = 0;
            for (int i = 0; i < cards.Count; ++i)
            {
                if (cards[i].IsChanged)
                {
                    ++numUpdated;
                }
            }
            userCards = new UserCard[numUpdated];
            numUpdated = 0;
            for (int i = 0; i < cards.Count; ++i)
            {
                if (cards[i].IsChanged)
                {
                    userCards[numUpdated] = new UserCard();
                    cards[i].copyTo(userCards[numUpdated]);
                    // Flags line up with array positions. For example, cards [A changed, B
                    // unchanged, C changed and created] give the array [A, C] and append "0" then
                    // "1".
                    if (cards[i].IsCreated)
                    {
                        flagsBuilder.Append('1');
                    }
                    else
                    {
                        flagsBuilder.Append('0');
                    }
                    ++numUpdated;
                }
            }
            // The flag string is read from MU3Context's shared StringBuilder, so it contains
            // whatever that builder held plus the characters appended here.
            flags = flagsBuilder.ToString();
        }

        /// <summary>
        /// Builds the changed-characters array and its flags in two passes over the user's
        /// characters, with one flag character per copied entry.
        /// </summary>
        public static void getUserCharacters(out UserCharacter[] userCharacters, out string flags, MU3User user)
        {
            var flagsBuilder = MU3Context.StringBuilder;
            var characters = user.Characters;
            var numUpdated = 0;
            for (int i = 0; i < characters.Count; ++i)
            {
                if (characters[i].IsChanged)
                {
                    ++numUpdated;
                }
            }
            userCharacters = new UserCharacter[numUpdated];
            numUpdated = 0;
            for (int i = 0; i < characters.Count; ++i)
            {
                if (characters[i].IsChanged)
                {
                    userCharacters[numUpdated] = new UserCharacter();
                    characters[i].copyTo(userCharacters[numUpdated]);
                    if (characters[i].IsCreated)
                    {
                        flagsBuilder.Append('1');
                    }
                    else
                    {
                        flagsBuilder.Append('0');
                    }
                    ++numUpdated;
                }
            }
            flags = flagsBuilder.ToString();
        }

        /// <summary>
        /// Looks up the character of the given card and returns at most one entry.
        /// </summary>
        public static void getUserCharacters(out UserCharacter[] userCharacters, out string flags, MU3User user, MU3UserCard userCard)
        {
            var character = user.getCharacter(userCard.CharaData.GetID(), false);
            // A missing or unchanged character gives an empty array and an empty flag string, so
            // the request carries no character.
            if ((character == null) || (!character.IsChanged))
            {
                userCharacters = new UserCharacter[0];
                flags = string.Empty;
                return;
            }

            userCharacters = new UserCharacter[1];
            userCharacters[0] = new UserCharacter();
            character.copyTo(userCharacters[0]);
            if (character.IsCreated)
            {
                flags = "1";
            }
            else
            {
                flags = "0";
            }
        }

        /// <summary>
        /// Builds the changed-items array and its flags in the same two-pass way as cards, in the
        /// user's item order.
        /// </summary>
        public static void getUserItems(out UserItem[] userItems, out string flags, MU3User user)
        {
            var flagsBuilder = MU3Context.StringBuilder;
            var items = user.Items;
            var numUpdated = 0;
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].IsChanged)
                {
                    ++numUpdated;
                }
            }
            userItems = new UserItem[numUpdated];
            numUpdated = 0;
            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].IsChanged)
                {
                    userItems[numUpdated] = new UserItem();
                    items[i].copyTo(userItems[numUpdated]);
                    if (items[i].IsCreated)
                    {
                        flagsBuilder.Append('1');
                    }
                    else
                    {
                        flagsBuilder.Append('0');
                    }
                    ++numUpdated;
                }
            }
            flags = flagsBuilder.ToString();
        }

        /// <summary>
        /// Clears flags only on cards, characters and items whose ids appear in the request that
        /// was sent. Other changed entries keep their flags for a later upload. Ids that no longer
        /// resolve on the user are skipped.
        /// </summary>
        private void clearFlags()
        {
            var req = (query_ as UpsertUserAll).request_;
            var cards = req.cmUpsertUserAll.userCardList;
            if (cards != null)
            {
                for (int i = 0; i < cards.Length; ++i)
                {
                    var card = user_.getCard(cards[i].cardId, false);
                    if (card == null)
                    {
                        continue;
                    }
                    if (card.IsChanged)
                    {
                        card.clearFlags();
                    }
                }
            }
            var characters = req.cmUpsertUserAll.userCharacterList;
            if (characters != null)
            {
                for (int i = 0; i < characters.Length; ++i)
                {
                    var character = user_.getCharacter(characters[i].characterId, false);
                    if (character == null)
                    {
                        continue;
                    }
                    if (character.IsChanged)
                    {
                        character.clearFlags();
                    }
                }
            }
            var items = req.cmUpsertUserAll.userItemList;
            if (items != null)
            {
                for (int i = 0; i < items.Length; ++i)
                {
                    // Items are found by both kind and id, because the kind is part of the lookup.
                    var item = user_.getItem((ItemType)items[i].itemKind, items[i].itemId, false);
                    if (item == null)
                    {
                        continue;
                    }
                    if (item.IsChanged)
                    {
                        item.clearFlags();
                    }
                }
            }
        }

        public override State proc()
        {
            switch (procImpl())
            {
            case State.Done:
                var res = (query_ as UpsertUserAll).response_;
                // Only return code 1 clears flags. Any other code, 120 included, turns a Done
                // reply into an error and leaves every flag set.
                switch (res.returnCode)
                {
                case 1:
                    clearFlags();
                    break;
                case 120:
                default:
                    state_ = State.Error;
                    break;
                }
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }
}
