/*
 * Describes the call that loads one player's profile. GetUserDataRequest carries only a userId and
 * a per-send nonce. GetUserDataResponse returns the userId and a single UserData object, which
 * holds level, points, ratings, score totals, and first and last play details. GetUserData binds
 * the pair to its endpoint, reports request_.userId as its UserID, and decodes the reply in
 * setResponse. All fields travel as JSON through NetPacketSerialize.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3 {

	[Serializable]
	public class UserData {
		/// <summary>
		/// The profile carries the player's access code along with the rest of the data.
		/// </summary>
		public string accessCode;
		public string userName;
		public int level;
		public int reincarnationNum;
		/// <summary>
		/// exp, the point totals and the score sums are long, while level and rating are int.
		/// </summary>
		public long exp;
		public long point;
		public long totalPoint;
		public int playCount;
		public int jewelCount;
		public int totalJewelCount;
		public int playerRating;
		public int highestRating;
		public int battlePoint;
		public int nameplateId;
		public int trophyId;
		public int cardId;
		public int characterId;
		public int tabSetting;
		public int tabSortSetting;
		public int cardCategorySetting;
		public int cardSortSetting;
		/// <summary>
		/// Explicit initializers; the other numeric fields start at the type default of 0 as well.
		/// </summary>
		public int playedTutorialBit = 0;

		public int firstTutorialCancelNum = 0;
		/// <summary>
		/// Sums of high scores, kept overall and per difficulty for both tech and battle scores.
		/// </summary>
		public long sumTechHighScore;
		public long sumTechBasicHighScore;
		public long sumTechAdvancedHighScore;
		public long sumTechExpertHighScore;
		public long sumTechMasterHighScore;
		public long sumTechLunaticHighScore;
		public long sumBattleHighScore;
		public long sumBattleBasicHighScore;
		public long sumBattleAdvancedHighScore;
		public long sumBattleExpertHighScore;
		public long sumBattleMasterHighScore;
		public long sumBattleLunaticHighScore;
		public string eventWatchedDate;
		public string cmEventWatchedDate;

		/// <summary>
		/// first* fields hold values recorded at first play and last* fields those of the latest
		/// play; every one is carried as a string.
		/// </summary>
		public string firstGameId;
		public string firstRomVersion;
		public string firstDataVersion;
		public string firstPlayDate;
		public string lastGameId;
		public string lastRomVersion;
		public string lastDataVersion;
		public string compatibleCmVersion;
		public string lastPlayDate;

		public int lastPlaceId;
		public string lastPlaceName;
		public int lastRegionId;
		public string lastRegionName;
		public int lastAllNetId;
		public string lastClientId;
		public int lastUsedDeckId;
		public int lastPlayMusicLevel;
		public int lastEmoneyBrand;
		public int lastEmoneyCredit;

		public static UserData create()
		{
			var member					= new UserData();
			return member;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static UserData deserialize( string str )
		{
			return NetPacketSerialize.fromJson<UserData>( str );
		}
	}

	[Serializable]
	public struct GetUserDataRequest
	{
		public int nonce_;			// 通信ごとに値を変える.
		public long	userId;

		public static GetUserDataRequest create()
		{
			var request						= new GetUserDataRequest();
			return request;
		}

		public string serialize()
		{
			// A new random nonce is stored on every serialize, so the same userId never yields an
			// identical body twice.
			nonce_							= NetPacketSerialize.RandomInt;
			return NetPacketSerialize.toJson( this );
		}

		public static GetUserDataRequest deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetUserDataRequest>( str );
		}
	} // class GetUserDataRequest

	[Serializable]
	public struct GetUserDataResponse
	{
		public long userId;
		/// <summary>
		/// userData is a class; a body without it, as for an unknown user, reads as one with default values.
		/// </summary>
		public UserData userData;
		public static GetUserDataResponse create()
		{
			var response					= new GetUserDataResponse();
			return response;
		}

		public string serialize()
		{
			return NetPacketSerialize.toJson( this );
		}

		public static GetUserDataResponse deserialize( string str )
		{
			return NetPacketSerialize.fromJson<GetUserDataResponse>( str );
		}
	} // class GetUserDataResponse

	public class GetUserData : INetQuery, IURLMangling
	{
		private const	string				URL_		= "CMGetUserDataApi";
		/// <summary>
		/// Static, so one suffix is shared across all GetUserData instances.
		/// </summary>
		private static	string				Safix_		= string.Empty;

		public	GetUserDataRequest			request_;
		public	GetUserDataResponse			response_;

		public string URL			{ get { return URL_; } }
		public string Safix			{ get { return Safix_; } set { Safix_ = value; } }

		/// <summary>
		/// Comes from the request, so it must be set before the query is sent.
		/// </summary>
		public long UserID			{ get { return request_.userId; } }
		public bool Compress		{ get { return true; } }

		public string getRequest()
		{
			return ( request_.serialize() );
		}

		public bool  setResponse(string str)
		{
			// A null or empty reply returns false and keeps response_ unchanged, including any
			// earlier userData.
			if( string.IsNullOrEmpty( str ) )
				return false;

			response_ = GetUserDataResponse.deserialize( str );
			return true;
		}

	} // class GetUserData

} // namespace CardMaker.MU3
