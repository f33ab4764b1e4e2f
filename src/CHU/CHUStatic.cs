/*
 * Gathers constants, enums and small helpers for this game's flow: print and render sizes, gacha
 * roll tables, animator hashes, sound cue aliases and a serializable settings block. Two parallel
 * tables map a GachaRollCount to a number of rolls and a credit cost. initialize must run once at
 * startup to fill Settings and the mask texture shader ID.
 */
using System;
using System.IO;
using UnityEngine;
using CardMaker.Common;
using CardMaker.CHU.DB;

namespace CardMaker.CHU
{
	public static class CHUStatic
	{
		public const string	GameName				= "Chunithm";
		public const uint	GameID					= 552_25_00;
		public const int	PrintWidthInPixels		= 768;
		public const int	PrintHeightInPixels		= 1052;
		public const int	RenderWidthInPixels		= 720;
		public const int	RenderHeightInPixels	= 1010;

		public static	readonly DateTime	GachaMaxDate			= new DateTime(2099, 1, 1);
		public static	readonly string		GachaDateInvalidString	= String.Empty;
		public const string GachaDateFormatString = "yyyy年MM月dd日 <HH:mm>まで";

		/// <summary>
		/// Both tables are indexed by GachaRollCount and are Max long. Invalid gives 0 rolls and -1
		/// credits, Roll1 gives 1 and 1, and Roll5 gives 5 and 5.
		/// </summary>
		private static readonly int[]		GachaRollCountTable		= new int[(int)GachaRollCount.Max]
		{
			0, 1, 5
		};
		private static readonly int[]		GachaRollCreditTable	= new int[(int)GachaRollCount.Max]
		{
			-1, 1, 5
		};
		public const int	CreditBooster	= 1;
		public const sbyte	DuplicateBonusNum	= 1;
		public const sbyte	EcoBonusNum	= 4;
		public const sbyte	GachaMedalNum	= 1;
		public const int	MaxGachaRollCount	= 5;
		public const int	MaxPrintsInLogin	= 11;
		public const int	ItemIdSoul			= 8020;

		public const int	TrophyPresentIdMedal_10		= 6104;
		public const int	TrophyPresentIdMedal_50		= 6105;
		public const int	TrophyPresentIdMedal_100	= 6106;

		/// <summary>
		/// Each name is hashed once here, so animator calls pass ints instead of hashing strings
		/// again.
		/// </summary>
		public static readonly int	AnimID_In			= Animator.StringToHash("in");
		public static readonly int	AnimID_In0			= Animator.StringToHash("in0");
		public static readonly int	AnimID_In1			= Animator.StringToHash("in1");
		public static readonly int	AnimID_Out			= Animator.StringToHash("out");
		public static readonly int	AnimID_Out0			= Animator.StringToHash("out0");
		public static readonly int	AnimID_Out1			= Animator.StringToHash("out1");
		public static readonly int	AnimID_Accept		= Animator.StringToHash("accept");
		public static readonly int	AnimID_Finish		= Animator.StringToHash("finish");
		public static readonly int	AnimID_Finish1		= Animator.StringToHash("finish1");
		public static readonly int	AnimID_Reset		= Animator.StringToHash("reset");
		public static readonly int	AnimID_Loop			= Animator.StringToHash("loop");
		public static readonly int	AnimID_Idle			= Animator.StringToHash("idle");
		public static readonly int	AnimID_Active		= Animator.StringToHash("active");
		public static readonly int	AnimID_Push			= Animator.StringToHash("push");
		public static readonly int	AnimID_On			= Animator.StringToHash("on");
		public static readonly int	AnimID_Off			= Animator.StringToHash("off");
		public static readonly int	AnimID_NextIn		= Animator.StringToHash("next_in");
		public static readonly int	AnimID_NextOut		= Animator.StringToHash("next_out");
		public static readonly int	AnimID_Left			= Animator.StringToHash("left");
		public static readonly int	AnimID_Right		= Animator.StringToHash("right");
		public static readonly int	AnimID_BoostOut		= Animator.StringToHash("boost_out");
		public static readonly int	AnimID_State		= Animator.StringToHash("state");

		/// <summary>
		/// Serializable so that JsonUtility in writeDefault can write its fields.
		/// </summary>
		[Serializable]
		public struct Settings_
		{
			public int	MaxPrints;
			public void initialize()
			{
				// MaxPrints defaults to MaxPrintsInLogin, which is 11.
				MaxPrints = MaxPrintsInLogin;
			}
		}

		public static Settings_ Settings = new Settings_();

		public enum LoginStatus
		{
			None,
			Success
		}

		public enum GachaRollCount
		{
			Invalid = 0,
			Roll1,
			Roll5,
			Max,
			/// <summary>
			/// Num is an alias of Max, the number of table entries including Invalid.
			/// </summary>
			Num = Max
		}

		/// <summary>
		/// Header timer states as CommonTimer.State takes them.
		/// </summary>
		public static class TimerState
		{
			public const int Hidden = CommonTimer.State_Hide;
		}

		/// <summary>
		/// CHU bank cues (SoundID.CHU) played with Project.CHU.
		/// </summary>
		public enum SoundEffect
		{
			SelectMusic = SoundID.CHU.VO_CM_PRINT_SELECT,
			Print = SoundID.CHU.VO_CM_PRINT_START,
		}

		/// <summary>
		/// MU3 bank cues played with Project.MU3; the check box sounds like the card selection of
		/// the MU3 card list.
		/// </summary>
		public enum SoundEffect_Cmn
		{
			CheckBox = 73,
		}

		public enum CardIcon
		{
			None,	// カード未所持
			New,	// 新規
			Get,	// 既所持
			Printed,// 印刷済み

			Max,
		};

		/// <summary>
		/// Holds -1 until initialize looks up the shader property ID.
		/// </summary>
		public static int ShaderPropertyID_MaskTexture = -1;

		/// <summary>
		/// Out-of-range values give 0 rolls, as Invalid does.
		/// </summary>
		public static int getRollCount(this GachaRollCount rollCount)
		{
			if (GachaRollCount.Invalid > rollCount || GachaRollCount.Max <= rollCount)
			{
				return 0;
			}
			return GachaRollCountTable[(int)rollCount];
		}
		/// <summary>
		/// Out-of-range values give -1, the same as Invalid's table entry.
		/// </summary>
		public static int getRollCredit(this GachaRollCount rollCount)
		{
			if (GachaRollCount.Invalid > rollCount || GachaRollCount.Max <= rollCount)
			{
				return -1;
			}
			return GachaRollCreditTable[(int)rollCount];
		}
		/// <summary>
		/// The scan starts at index 1, so a count of 0 never matches and falls through to Invalid.
		/// A count of 5 gives Roll5, and 3 gives Invalid.
		/// </summary>
		public static GachaRollCount getRollCountType(int count)
		{
			for (int i = 1; i < GachaRollCountTable.Length; ++i)
			{
				if (GachaRollCountTable[i] == count)
				{
					return (GachaRollCount)i;
				}
			}
			return GachaRollCount.Invalid;
		}

		/// <summary>
		/// Always returns true. Call it before reading Settings.MaxPrints or
		/// ShaderPropertyID_MaskTexture.
		/// </summary>
		public static bool initialize()
		{
			Settings.initialize();

			ShaderPropertyID_MaskTexture = Shader.PropertyToID("_MaskTex");
			return true;
		}

		/// <summary>
		/// Writes the current Settings as indented JSON to path; any exception is swallowed.
		/// </summary>
		private static void writeDefault(string path)
		{
			try
			{
				File.WriteAllText(path, JsonUtility.ToJson(Settings, true));
			}
			catch
			{
			}
		}
	}
}
