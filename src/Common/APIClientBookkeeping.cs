/*
 * Defines JSON packet bodies for asking for and returning per-client bookkeeping records, each
 * converting itself through Common.NetPacketSerialize.toJson and fromJson. ClientBookkeeping is a
 * flat record of unsigned credit, play-count, play-time and print counters, plus a client id and
 * an update date held as a string. GetClientBookkeepingRequest carries a place id and a nonce that
 * is refreshed on every serialize call. GetClientBookkeepingResponse returns a place id, a length
 * and an array of ClientBookkeeping records.
 */
using System;

namespace CardMaker.Common {
    [Serializable]
    public class ClientBookkeeping {
        public uint placeId;
        public string clientId;
        public string updateDate;
        public uint totalCredit;
        public uint coinCredit;
        public uint emoneyCredit;
        public uint serviceCredit;
        public uint usedCreditOngeki;
        public uint usedCreditChunithm;
        public uint usedCreditMaimai;
        public uint totalPlayNum;
        public uint totalPlayNumOngeki;
        public uint totalPlayNumChunithm;
        public uint totalPlayNumMaimai;
        public uint totalRunningTime;
        public uint totalPlayTime;
        public uint averagePlayTime;
        public uint averagePlayTimeOngeki;
        public uint averagePlayTimeChunithm;
        public uint averagePlayTimeMaimai;
        public uint playRatio;
        public uint totalPrintNum;
        public uint totalPrintNumOngeki;
        public uint totalPrintNumChunithm;
        public uint totalPrintNumMaimai;
        public uint chargeEcoBonusNumOngeki;
        public uint nochargeEcoBonusNumOngeki;
        public uint chargeEcoBonusNumChunithm;
        public uint normalPrintSupplyNumOngeki;
        public uint holoPrintSupplyNumOngeki;
        public uint totalEcoBonusSupplyNumOngeki;

        /// <summary>
        /// Returns a record with every counter at zero and with clientId and updateDate null.
        /// </summary>
        public static ClientBookkeeping create() {
			return new ClientBookkeeping ();
		}

		public string serialize() {
			return Common.NetPacketSerialize.toJson (this);
		}

		public static ClientBookkeeping deserialize(string str) {
			return Common.NetPacketSerialize.fromJson<ClientBookkeeping> (str);
		}
    }

    /// <summary>
    /// 課金履歴、稼働履歴取得要求パケットボディ
    /// </summary>
    [Serializable]
    public struct GetClientBookkeepingRequest {
		public int nonce_;
        public int placeId;

        public static GetClientBookkeepingRequest create() {
            return new GetClientBookkeepingRequest() {};
        }

        public string serialize() {
			// A fresh random nonce is written before conversion, so two serialize calls give
			// different JSON; because this is a struct, the new value stays in the variable
			// serialize was called on.
			nonce_ = Common.NetPacketSerialize.RandomInt;
            return Common.NetPacketSerialize.toJson(this);
        }

        public static GetClientBookkeepingRequest deserialize(string str) {
            return Common.NetPacketSerialize.fromJson<GetClientBookkeepingRequest>(str);
        }
    }

    /// <summary>
    /// 課金履歴、稼働履歴取得応答パケットボディ
    /// </summary>
    [Serializable]
    public struct GetClientBookkeepingResponse {
        public int placeId;
        /// <summary>
        /// Nothing here ties length to the size of clientBookkeepingList; each is carried exactly
        /// as it was set.
        /// </summary>
        public int length;
        public ClientBookkeeping[] clientBookkeepingList;

        public static GetClientBookkeepingResponse create() {
            return new GetClientBookkeepingResponse() { };
        }

        public string serialize() {
            return Common.NetPacketSerialize.toJson(this);
        }

        public static GetClientBookkeepingResponse deserialize(string str) {
            return Common.NetPacketSerialize.fromJson<GetClientBookkeepingResponse>(str);
        }
    }
}
