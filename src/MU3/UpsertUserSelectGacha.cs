/*
 * Defines the data and query for the select-gacha upsert call. The serializable structs describe
 * the JSON request and response: user data, changed characters and cards with their flag strings,
 * and a list of select-gacha log entries. UpsertUserSelectGacha implements INetQuery. It
 * serializes request_ in getRequest and fills response_ in setResponse, and it reports a fixed
 * URL, compression on and the request's user id.
 */
using System;
using CardMaker.Common;
using CardMaker.MU3.DataStudio;
using AMDaemon;
using UnityEngine;

namespace CardMaker.MU3
{
    [Serializable]
    public struct CMUpsertUserSelectGacha
    {
        public UserData[] userData;

        public UserCharacter[] userCharacterList;

        public UserCard[] userCardList;

        public string isNewCharacterList;

        public string isNewCardList;

        public static CMUpsertUserSelectGacha create()
        {
            return new CMUpsertUserSelectGacha();
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson<CMUpsertUserSelectGacha>(this);
        }

        public static CMUpsertUserSelectGacha deserialize(string str)
        {
            return NetPacketSerialize.fromJson<CMUpsertUserSelectGacha>(str);
        }
    }

    [Serializable]
    public struct SelectGachaLog
    {
        public int gachaId;

        public int useSelectPoint;

        public int convertType;

        public int convertItem;

        public static SelectGachaLog create()
        {
            return new SelectGachaLog();
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson<SelectGachaLog>(this);
        }

        public static SelectGachaLog deserialize(string str)
        {
            return NetPacketSerialize.fromJson<SelectGachaLog>(str);
        }
    }

    [Serializable]
    public struct UpsertUserSelectGachaRequest
    {
        /// <summary>
        /// Filled with a new random value every time serialize runs, so two serializations of the
        /// same request differ in this field.
        /// </summary>
        public int nonce_;

        public int regionId;

        public long userId;

        public int placeId;

        public string clientId;

        public string playDate;

        public CMUpsertUserSelectGacha cmUpsertUserSelectGacha;

        public SelectGachaLog[] selectGachaLogList;

        public static UpsertUserSelectGachaRequest create()
        {
            return new UpsertUserSelectGachaRequest();
        }

        public string serialize()
        {
            // serialize changes the struct itself. Because getRequest calls it on the request_
            // field, the new nonce is kept in the query's stored request.
            nonce_ = NetPacketSerialize.RandomInt;
            return NetPacketSerialize.toJson<UpsertUserSelectGachaRequest>(this);
        }

        public static UpsertUserSelectGachaRequest deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserSelectGachaRequest>(str);
        }
    }

    [Serializable]
    public struct UpsertUserSelectGachaResponse
    {
        public int returnCode;

        public string apiName;

        public static UpsertUserSelectGachaResponse create()
        {
            return new UpsertUserSelectGachaResponse();
        }

        public string serialize()
        {
            return NetPacketSerialize.toJson<UpsertUserSelectGachaResponse>(this);
        }

        public static UpsertUserSelectGachaResponse deserialize(string str)
        {
            return NetPacketSerialize.fromJson<UpsertUserSelectGachaResponse>(str);
        }
    }

    public class UpsertUserSelectGacha : INetQuery, IURLMangling
    {
        private const string URL_ = "CMUpsertUserSelectGachaApi";

        public UpsertUserSelectGachaRequest request_;

        public UpsertUserSelectGachaResponse response_;

        public string URL => URL_;

        /// <summary>
        /// The backing value is static, so setting Safix on any instance changes it for all
        /// UpsertUserSelectGacha queries.
        /// </summary>
        public string Safix { get { return Safix_; } set { Safix_ = value; } }

        public long UserID { get { return request_.userId; } }

        /// <summary>
        /// Always true for this query.
        /// </summary>
        public bool Compress { get { return true; } }

        public string getRequest()
        {
            return request_.serialize();
        }

        public bool setResponse(string str)
        {
            // A null or empty body returns false and leaves response_ as it was. Any other text is
            // deserialized and returns true.
            if (string.IsNullOrEmpty(str))
            {
                return false;
            }
            response_ = UpsertUserSelectGachaResponse.deserialize(str);
            return true;
        }

        /// <summary>
        /// Starts as an empty string and is shared by all instances.
        /// </summary>
        private static string Safix_ = string.Empty;
    }
}
