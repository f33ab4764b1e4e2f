/*
 * Holds the player profile record, its e-money settings and rank-up results, and fetches them from
 * CMGetUserDataApi. The constructor sends the user id. When the base Packet reports Done, proc
 * copies the returned profile into user_.Data only if it carries a non-empty userName, and only
 * then sets IsExistUser. The e-money part of the reply is always stored on the user, with an
 * all-zero default when it is absent. All Clone methods are shallow MemberwiseClone copies.
 */
using System.Collections.Generic;
using CardMaker.Common;

namespace CardMaker.CHU {

	[System.Serializable]
	public class UserData {
		public string accessCode;
		public string userName;
		public string userNameEx;
		public int level;
		public int reincarnationNum;	//リバイバル回数	
		public long exp;
		public long point;
		public long totalPoint;
		public int avatarPoint;
		public int medal;
		public int playCount;
		public int multiPlayCount;
		public int netBattleWinCount;
		public int netBattleLoseCount;
		public int netBattleConsecutiveWinCount;
		public int netBattle1stCount;
		public int netBattle2ndCount;
		public int netBattle3rdCount;
		public int netBattle4thCount;
		public int playerRating;
		public int highestRating;
		public int battleRankId;	// アリーナクラスID	
		public int battleRankPoint;	// アリーナクラスポイント	
		public int eliteRankPoint;	// エリートクラスポイント	
		/// <summary>
		/// Being a List, this member is shared, not duplicated, by Clone below.
		/// </summary>
		public List<RankUpChallengeResult> rankUpChallengeResults; // アリーナ・エリートクラスランク昇格検定	
		public int netBattleCorrection;
		public bool isNetBattleHost;
		public int netBattleEndState;
		public int netBattleErrCnt;
		public int netBattleHostErrCnt;
		public int nameplateId;
		public int frameId;
		public int characterId;
		public int charaIllustId;
		public int trophyId;
		public int mapIconId;
		public int voiceId;
		public int skillId;
		public int classEmblemMedal;
		public int classEmblemBase;
		public int overPowerPoint;
		public int overPowerRate;
		public int overPowerLowerRank;
		public int playedTutorialBit;
		public int firstTutorialCancelNum;
		public int masterTutorialCancelNum;
		public int totalMapNum;
		public int stockedGridCount;
		public int exMapLoopCount;
		public long totalHiScore;
		public long totalBasicHighScore;
		public long totalAdvancedHighScore;
		public long totalExpertHighScore;
		public long totalMasterHighScore;
		public long totalUltimaHighScore;
		public string eventWatchedDate;
		public int friendCount;
		public int avatarWear;
		public int avatarHead;
		public int avatarFace;
		public int avatarSkin;
		public int avatarItem;
		public int avatarFront;
		public int avatarBack;
		public string firstGameId;
		public string firstRomVersion;
		public string firstDataVersion;
		public string firstPlayDate;
		public string lastGameId;
		public string lastRomVersion;
		public string lastDataVersion;
		public string lastPlayDate;
		public int lastPlaceId;
		public string lastPlaceName;
		public int lastRegionId;
		public string lastRegionName;
		public int lastAllNetId;
		public string lastClientId;
		/// <summary>
		/// proc reads the response-level userEmoney, not this one nested inside userData.
		/// </summary>
		public UserEmoney userEmoney;

		public int ext1;
		public int ext2;
		public int ext3;
		public int ext4;
		public int ext5;
		public int ext6;
		public int ext7;
		public int ext8;
		public int ext9;
		public int ext10;
		public string extStr1;
		public string extStr2;
		public long extLong1;
		public long extLong2;

		/// <summary>
		/// This is a shallow copy. Value fields and strings are effectively independent, but the
		/// clone and the original share the same rankUpChallengeResults list and userEmoney object.
		/// </summary>
		public UserData Clone() { return (UserData)MemberwiseClone(); }
		public string serialize() { return NetPacketSerialize.toJson( this ); }
		public static UserData deserialize( string str ) { return NetPacketSerialize.fromJson<UserData>( str ); }
    }
    
    [System.Serializable]
    public  class UserEmoney {
        public int        type;
        public int        emoneyCredit;
        public int        emoneyBrand;
        public int        ext1;
        public int        ext2;
        public int        ext3;

        /// <summary>
        /// Every field is an int, so this shallow clone is a fully independent copy.
        /// </summary>
        public UserEmoney Clone() { return (UserEmoney)MemberwiseClone(); }
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static UserEmoney deserialize( string str ) { return NetPacketSerialize.fromJson<UserEmoney>( str ); }
    }


	[System.Serializable]
	public class RankUpChallengeResult {
		public int result;
		/// <summary>
		/// With only an int field, the clone shares nothing with the original.
		/// </summary>
		public RankUpChallengeResult Clone() { return (RankUpChallengeResult)MemberwiseClone(); }
		public string serialize() { return NetPacketSerialize.toJson( this ); }
		public static RankUpChallengeResult deserialize( string str ) { return NetPacketSerialize.fromJson<RankUpChallengeResult>( str ); }
	}


    [System.Serializable]
    public struct GetUserDataRequest : RequestBase {
        public long userId;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserDataRequest deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserDataRequest>( str ); }
    }

    [System.Serializable]
    public struct GetUserDataResponse : ResponseBase {
        public long userId;
        public UserData userData;
        /// <summary>
        /// Sent beside userData, and this is the copy proc stores on the user.
        /// </summary>
        public UserEmoney  userEmoney;
        public string serialize() { return NetPacketSerialize.toJson( this ); }
        public static GetUserDataResponse deserialize( string str ) { return NetPacketSerialize.fromJson<GetUserDataResponse>( str ); }
    }


    public class GetUserData : QueryBase {

        public const string URL_ = "CMGetUserDataApi";
        public GetUserDataRequest request_;
        public GetUserDataResponse response_;

        public GetUserData() {
        }

        public override string URL { get { return URL_; } }
        public override long UserID { get { return request_.userId; } }
        public override RequestBase Request { get { return request_; } }
        public override ResponseBase Response { get { return response_; } }
        /// <summary>
        /// An empty or null body is rejected and leaves response_ unchanged.
        /// </summary>
        public override bool setResponse( string str ) {
            if ( string.IsNullOrEmpty( str ) ) return false;
            response_ = GetUserDataResponse.deserialize( str );
            return true;
        }

    }


    public class PacketGetUserData : Packet {
        private CHUUser user_; //	ユーザ情報

        public PacketGetUserData( CHUUser user ) {
            user_ = user;

            // パケット作成
            var param = new GetUserData();
            param.request_.userId = user_.UserID;
            // Stays false unless a Done reply carries a non-empty userName.
            IsExistUser = false;
            create( param );
        }

        /// <summary>
        /// Also settable from outside, so callers read it only after proc has reached Done.
        /// </summary>
        public bool IsExistUser { get; set; }

        public override State proc() {
            State state = base.proc();
            switch ( state ) {
            case State.Done:
                // 検索成功
                UserData UserData
                    = ( query_ as GetUserData ).response_.userData;
                // A null or empty userName counts as "no such user". In that case user_.Data keeps
                // its previous contents.
                if ( !string.IsNullOrEmpty( UserData.userName ) ) {
                    user_.Data.copyFrom( UserData );
                    IsExistUser = true;
                }
                UserEmoney UserEmoney
                    = ( query_ as GetUserData ).response_.userEmoney;
                // If the reply has no e-money object, a default one with every field 0 is used.
                // This means user_.UserEmoney is non-null after a Done.
                if(UserEmoney == null)
                {
                    UserEmoney = new UserEmoney();
                }
                // Stored whether or not the user was found above.
                user_.UserEmoney = UserEmoney;
                break;
            case State.Error:
                break;
            }
            return state_;
        }
    }

}
