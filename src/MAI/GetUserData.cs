/*
 * Downloads a user's full profile record and copies it into the user's local data.
 * PacketGetUserData clears IsExistUser and then sends a GetUserData query with the user's ID. When
 * proc sees Done and the returned userData has a non-empty userName, the record goes to user_.Data
 * through copyFrom and IsExistUser is set. UserData is the JSON-mapped profile carried in the
 * response; Clone makes a shallow copy, and serialize/deserialize convert it through
 * NetPacketSerialize.
 */
using CardMaker.Common;

namespace CardMaker.MAI {
    [System.Serializable]
    public class UserData {
        public string accessCode;
        public string userName;

        public string friendCode;
        public int isNetMember;

        public int playerRating;
        public int highestRating;
        public int gradeRank;
        public int nameplateId;
        public int iconId;
        public int trophyId;
        public int plateId;
        public int titleId;
        /// <summary>
        /// The only field of reference type other than the strings; Clone shares this array instead
        /// of copying it.
        /// </summary>
        public int[] charaSlot;
        public long contentBit;
        public int selectMapId;

        public int playCount;
        public int playVsCount;
        public int playSyncCount;
        public int winCount;
        public int helpCount;
        public int comboCount;

        public long totalHiScore;
        public long totalBasicHighScore;
        public long totalAdvancedHighScore;
        public long totalExpertHighScore;
        public long totalMasterHighScore;
        public long totalReMasterHighScore;

        public int totalHighSync;
        public int totalBasicSync;
        public int totalAdvancedSync;
        public int totalExpertSync;
        public int totalMasterSync;
        public int totalReMasterSync;

        public int totalDeluxscore;
        public int totalAchievement;
        public string eventWatchedDate;
        public string lastGameId;
        public string lastRomVersion;
        public string lastDataVersion;
        public string lastLoginDate;
        public string lastPlayDate;
        public int lastPlaceId;
        public string lastPlaceName;
        public int lastAllNetId;
        public int lastRegionId;
        public string lastRegionName;
        public string lastClientId;
        public string lastCountryCode;
        public string firstGameId;
        public string firstRomVersion;
        public string firstDataVersion;
        public string firstPlayDate;
        public string compatibleCmVersion;
        public int totalAwake;
        public int cmLastEmoneyBrand;
        public int cmLastEmoneyCredit;

        public UserData() {
        }

        public UserData Clone() {
            // MemberwiseClone copies field values, so the clone and the original refer to the same
            // charaSlot array, and a change to its elements through either one shows in both.
            return (UserData)this.MemberwiseClone();
        }

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static UserData deserialize( string str ) {
            return NetPacketSerialize.fromJson<UserData>( str );
        }
    }

    [System.Serializable]
    public struct GetUserDataRequest : RequestBase {
        public long userId;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserDataRequest deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserDataRequest>( str );
        }
    }

    [System.Serializable]
    public struct GetUserDataResponse : ResponseBase {
        public long userId;
        public UserData userData;

        public string serialize() {
            return NetPacketSerialize.toJson( this );
        }

        public static GetUserDataResponse deserialize( string str ) {
            return NetPacketSerialize.fromJson<GetUserDataResponse>( str );
        }
    }

    public class GetUserData : QueryBase {
        public const string URL_ = "CMGetUserDataApi";
        public GetUserDataRequest request_;
        public GetUserDataResponse response_;

        public GetUserData() {
        }

        public override string URL {
            get { return URL_; }
        }

        public override long UserID {
            get { return this.request_.userId; }
        }

        public override RequestBase Request {
            get { return this.request_; }
        }

        public override ResponseBase Response {
            get { return this.response_; }
        }

        public override bool setResponse( string str ) {
            if( string.IsNullOrEmpty( str ) ) {
                return false;
            }

            this.response_ = GetUserDataResponse.deserialize( str );
            return true;
        }
    }

    public class PacketGetUserData : Packet {
        private MAIUser user_;

        public PacketGetUserData( MAIUser user ) {
            this.user_ = user;

            GetUserData getData = new GetUserData();
            getData.request_.userId = this.user_.UserID;
            // Reset before the request, so a packet that ends in Error, or gets a reply with no
            // name, reports the user as absent.
            this.IsExistUser = false;
            this.create( getData );
        }

        /// <summary>
        /// Becomes true only in proc's Done branch when a name came back; otherwise it keeps the
        /// false set in the constructor.
        /// </summary>
        public bool IsExistUser { get; set; }

        public override State proc() {
            State state = base.proc();

            switch( state ) {
                case State.Done: {
                    UserData curUserData = ( this.query_ as GetUserData ).response_.userData;
                    // An empty or null userName is taken to mean the user has no record:
                    // user_.Data is then left untouched and IsExistUser stays false.
                    if( !string.IsNullOrEmpty( curUserData.userName ) ) {
                        // The record is handed to copyFrom on the existing Data object; no new
                        // Data object is assigned here.
                        this.user_.Data.copyFrom( curUserData );
                        this.IsExistUser = true;
                    }
                }
                break;

                case State.Error: {
                }
                break;
            }

            return this.state_;
        }
    }
}
