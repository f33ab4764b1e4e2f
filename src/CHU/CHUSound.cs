namespace CardMaker.CHU
{
	/// <summary>
	/// Names of the CHU bank cues (SoundID.CHU) the print queue plays with Project.CHU.
	/// </summary>
	public static class CHUSound
	{
		public static class Se
		{
			public const int IDCardPrinting1	= SoundID.CHU.SE_PRINT_START;
			public const int PrintedIDCard		= SoundID.CHU.SE_PRINT_END;
			public const int CHU018				= SoundID.CHU.VO_CM_PRINT_END;
		}
	}

	/// <summary>
	/// Button cues of the home screen, played with Project.CHU.
	/// </summary>
	public enum ButtonSound
	{
		Gacha	= SoundID.CHU.SE_SYSTEM_ENTER,
		Change	= SoundID.CHU.SE_SYSTEM_CURSOR,
	}

	/// <summary>
	/// Played on the home screen when a draw of the list has its boost ready.
	/// </summary>
	public enum GachaSound
	{
		TicketPop	= SoundID.CHU.VO_CM_SYSTEM_BOOSTER_INFO,
	}

	/// <summary>
	/// Played when the home screen comes in.
	/// </summary>
	public enum TopSound
	{
		Jingle	= SoundID.CHU.SE_SYSTEM_TRANSITION,
	}

	/// <summary>
	/// Cues of the shared banks: MU1_CMN with Project.MU3 (the numbers the MU3 card reader screen
	/// plays for the same moments), CHU_CMN with Project.CHU.
	/// </summary>
	public static class SoundDefine
	{
		public enum MU1_CMN
		{
			POP				= 243,
			SYSTEM_ERROR	= 244,
		}

		public enum CHU_CMN
		{
			SYSTEM_DEFINE	= SoundID.CHU.SE_SYSTEM_ENTER,
		}
	}
}
