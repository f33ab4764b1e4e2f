/*
 * Holds MU3 game constants, conversions between server and client rarity values, gacha cost and
 * bonus tables, sort options, cached animator hashes, and run-time settings. Call initialize once
 * before use: it resets Settings to defaults and caches the mask texture shader property ID, which
 * stays 0 until then. The animator hash fields are computed when the class is first touched. The
 * rarity helpers switch on RarityType values from DataStudio, so each rarity outside their listed
 * cases falls through to the stated default.
 */
using UnityEngine;
using System;
using System.IO;
using CardMaker.MU3.DataStudio;

using Common = CardMaker.Common;
using DataStudio = CardMaker.MU3.DataStudio;

namespace CardMaker.MU3
{
	public static class MU3Static
	{
		public const string		GameName					= "Ongeki";
		public const uint		GameID						= 5522500;

		public const int		InvalidCardID				= 0;
		/// <summary>
		/// Kept as a long because the value does not fit in an int.
		/// </summary>
		public const long		ItemTypeOffset				= 10000000000L;

		/// <summary>
		/// Copied into Settings.MaxPrints by Settings_.initialize.
		/// </summary>
		public const int		DefaultMaxPrints			= 12;
		public const int		DefaultMaxRollCards			= 34;

		public const int		PrintWidthInPixels			= 768;
		public const int		PrintHeightInPixels			= 1052;

		public const int		RenderWidthInPixels			= 720;
		public const int		RenderHeightInPixels		= 1010;

		public const int		AwakeMoreLevel				= 70;			// アウェイクモア表示レベル闘魂機体
		public const int		AwakeMoreLevelN				= 100;			// アウェイクモア表示レベル通常機体

		public const int		CardOwnCountMaxNormal		= 11;
		public const int		CardOwnCountMaxRare			= 5;

		public const int		MaxLevelBase				= 10;
		public const int		LevelMaxGainPerCard			= 5;
		public const int		LevelMaxGainPerPrint		= 40;

		public const int		QRCellSize					= 5;
		public const int		QRMargin					= 0;

		public const int		MaxItems					= 99;
		public const int		CreditPrint					= 1;
		public const int		CreditHolo					= 1;

		public const int		PrintRefundID				= 10;
		public const int		DispPrintDeadline			= 30;

		#region UpsertUserPrintPlaylogKind
		public const int		UpsertUserPrintPlaylogKind_Print			= 1;
		public const int		UpsertUserPrintPlaylogKind_Gacha			= 2;
		public const int		UpsertUserPrintPlaylogKind_Holo				= 3;
		#endregion

		public const sbyte		EcoBonusAlmity				= 4;

		/// <summary>
		/// Stays 0 until initialize assigns it.
		/// </summary>
		public static int		ShaderPropertyID_MaskTexture;

		// 自己解花できるカード枚数取得.
		public static int getCardOwnCountMax( RarityType rarity )
		{
			// Compares by the enum's underlying order, so every rarity at or below N gets 11 and
			// every rarity above it gets 5.
			return (rarity <= RarityType.N) ? CardOwnCountMaxNormal : CardOwnCountMaxRare;
		}

		// 自己解花できるカードかどうか.
		public static bool hasSpecialHolo( RarityType rarity )
		{
			// Only N and R return false; every other value, including SR, SSR and any other
			// member, returns true.
			switch( rarity )
			{
			case RarityType.N:
			case RarityType.R:
				return false;
			}
			return true;
		}

		/// <summary>
		/// These arrays line up by index with GachaRollCounts: index 0 is a single roll, index 1 is
		/// 5 rolls and index 2 is 11 rolls. An 11-roll costs 11 tickets but 10 credits.
		/// </summary>
		public static readonly	int[]				GachaTicketCost				= { 1, 5, 11 };
		public static readonly	int[]				GachaCreditCosts			= { 1, 5, 10 };
		public static readonly	int[]				GachaRollCounts				= { 1, 5, 11 };
		public const			int					MaxGachaRollCount			= 11;
		public static readonly	int[]				GachaAlmityBonus			= { 1, 5, 11 };
		public static readonly	int[]				GachaSelectPointBonus		= { 1, 5, 11 };
		public static readonly	DateTime			GachaMaxDate				= new DateTime( 2099, 1, 1 );
		public static readonly	string				GachaDateInvalidString		= string.Empty;
		public const			string				GachaDateFormatString		= "yyyy年MM月dd日＜HH:mm＞まで";
		public const			string				GachaBonusFormatString		= "オールマイティジュエル ×{0}";

		/// <summary>
		/// A lookup indexed by rarity value; indices 4 to 11 give 0, index 12 gives 3, and an index
		/// outside 0 to 12 throws.
		/// </summary>
		public static readonly	int[]				RarityToIndex				= {0,1,2,4,0,0,0,0,0,0,0,0,3};

		public static int getGachaBonus( int rollCount )
		{
			// Clamps to the table's ends: 1 or less gives 1, and 11 or more gives 11. Anything in
			// between returns the roll count itself, so 5 gives 5 and 7 gives 7.
			if( rollCount <= GachaRollCounts[ 0 ] )
				return GachaAlmityBonus[ 0 ];
			if( GachaRollCounts[ 2 ] <= rollCount )
				return GachaAlmityBonus[ 2 ];
			return rollCount;
		}

		public static int getLimitBreakOverBonus( RarityType rarity )
		{
			// R gives 290, SR and SRPlus give 580, and every other rarity, N included, falls
			// through to 5800.
			switch( rarity )
			{
			case RarityType.R:
				return ( BonusLimitOverMax_R );
			case RarityType.SR:
			case RarityType.SRPlus:
				return ( BonusLimitOverMax_SR );
			}
			return ( BonusLimitOverMax_SSR );
		}



		public enum GachaKind
		{
			Normal = 0,
			Pickup = 1,
			BonusRestored = 2,
			Free = 3,
			PickupBonusRestored = 4,

			/// <summary>
			/// Max shares the value 4 with PickupBonusRestored, so it is the last valid kind, not a
			/// count of kinds.
			/// </summary>
			Max = 4,
		};

		/// <summary>
		/// This nested GachaType differs from DataStudio.GachaType, which is why isFreeGacha names
		/// the DataStudio one in full.
		/// </summary>
		public enum GachaType
		{
			Normal = 0,

			Max = 0
		};

		public static bool isFreeGacha( GachaData gachaData )
		{
			// True only for the Free and FreeSR types.
			return (gachaData.Type == DataStudio.GachaType.Free || DataStudio.GachaType.FreeSR == gachaData.Type ) ? true : false;
		}


		public const int		BonusLimitOverMax_R = 290;
		public const int		BonusLimitOverMax_SR = 580;
		public const int		BonusLimitOverMax_SSR = 5800;

		public enum RarityServer
		{
			None = 0,
			N = 1,
			R = 2,
			SR = 3,
			SSR = 4,
		};

		public enum LoginStatus
		{
			None = 0,
			Success = 1,
		}

		public static RarityType rarityServerToClient( int rarityServer )
		{
			// Server values 1 to 4 map to N, R, SR and SSR; any other number, 0 included, gives
			// RarityType.Max.
			switch( rarityServer )
			{
			case 1:		return RarityType.N;
			case 2:		return RarityType.R;
			case 3:		return RarityType.SR;
			case 4:		return RarityType.SSR;
			}
			return RarityType.Max;
		}

		public static RarityServer rarityClientToServer( RarityType rarityCrient )
		{
			// Only N, R, SR and SSR have server values; SRPlus or any other rarity gives None.
			switch( rarityCrient )
			{
			case RarityType.N:		return RarityServer.N;
			case RarityType.R:		return RarityServer.R;
			case RarityType.SR:		return RarityServer.SR;
			case RarityType.SSR:	return RarityServer.SSR;
			}
			return RarityServer.None;
		}

		/// <summary>
		/// SortType values index into SortType_Names, whose 7 entries cover 0 to 6.
		/// </summary>
		public const int		FilterSortInvalidValue = -1;
		public const int		SortType_CardNo = 0;
		public const int		SortType_Awake = 1;
		public const int		SortType_Rarity = 2;
		public const int		SortType_Power = 3;
		public const int		SortType_MaxPower = 4;
		public const int		SortType_Level = 5;
		public const int		SortType_MaxLevel = 6;


		public const int		Order_Ascend = 0;
		public const int		Order_Descend = 1;

		public static readonly string[] SortType_Names =
		{
			"デフォルト",
			"解花",
			"レアリティー",
			"攻撃力",
			"MAX攻撃力",
			"レベル",
			"MAXレベル",
		};

		// ges_card_rarityテーブル
		public const int RaritySSRIndex = 4;

		/// <summary>
		/// The hashes are computed once at class initialization, so animator calls can pass ints
		/// instead of hashing strings each time.
		/// </summary>
		public static readonly int AnimID_In = Animator.StringToHash ("in");
		public static readonly int AnimID_In0 = Animator.StringToHash ("in0");
		public static readonly int AnimID_In1 = Animator.StringToHash ("in1");
		public static readonly int AnimID_Out = Animator.StringToHash ("out");
		public static readonly int AnimID_Out0 = Animator.StringToHash ("out0");
		public static readonly int AnimID_Out1 = Animator.StringToHash ("out1");
		public static readonly int AnimID_Accept = Animator.StringToHash ("accept");
		public static readonly int AnimID_Finish = Animator.StringToHash ("finish");
		public static readonly int AnimID_Finish1 = Animator.StringToHash ("finish1");
		public static readonly int AnimID_Reset = Animator.StringToHash ("reset");
		public static readonly int AnimID_Loop = Animator.StringToHash ("loop");
		public static readonly int AnimID_Idle = Animator.StringToHash ("idle");
		public static readonly int AnimID_Active = Animator.StringToHash ("active");
		public static readonly int AnimID_Push = Animator.StringToHash ("push");
		public static readonly int AnimID_On = Animator.StringToHash ("on");
		public static readonly int AnimID_Off = Animator.StringToHash ("off");
		public static readonly int AnimID_NextIn = Animator.StringToHash ("next_in");
		public static readonly int AnimID_NextOut = Animator.StringToHash ("next_out");
		public static readonly int AnimID_Left = Animator.StringToHash ("left");
		public static readonly int AnimID_Right = Animator.StringToHash ("right");
		public static readonly int AnimID_State = Animator.StringToHash ("state");
		public static readonly int AnimID_State2 = Animator.StringToHash ("state2");

		[System.Serializable]
		public struct Settings_
		{
			public int		MaxPrints;
			public int		MaxRollCards;
			public bool		LocationTest;
			public string	OptionDir;
			/// <summary>
			/// Defaults: MaxPrints 12, MaxRollCards 34, LocationTest off and OptionDir empty.
			/// </summary>
			public void initialize()
			{
				MaxPrints			= DefaultMaxPrints;
				MaxRollCards		= DefaultMaxRollCards;
				LocationTest		= false;
				OptionDir			= string.Empty;
			}
		} // class Settings_

		/// <summary>
		/// A struct in a static field, so Settings.initialize() changes the field in place; calling
		/// it on a copied local would leave Settings unchanged.
		/// </summary>
		public static Settings_ Settings = new Settings_();

		private static void writeDefault( string path )
		{
			try
			{
				// Writes Settings as indented JSON. Any exception, such as a missing directory or
				// a denied write, is swallowed, so the caller gets no sign of failure.
				File.WriteAllText( path, JsonUtility.ToJson( Settings, true ) );
			}
			catch {}
		}

		public static bool IsTouch
		{
			get
			{
				var input = Common.ContextBase<Common.CommonContext>.Instance.ContextUI.getInput();
				// True only while there is at least one touch and touch 0 is in the Began phase,
				// not while it is held or moving.
				return ( 0 < input.touchCount && input.getTouch( 0 ).phase == TouchPhase.Began );
			}
		}
	
		public static bool initialize()
		{
			// Must run before ShaderPropertyID_MaskTexture is used, since the ID is assigned only
			// here; this always returns true.
			Settings.initialize();

			ShaderPropertyID_MaskTexture = Shader.PropertyToID ("_MaskTex");

			return true;
		}

	}
}
