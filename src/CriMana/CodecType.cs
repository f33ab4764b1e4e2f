namespace CriMana
{
	/// <summary>
	/// 動画ストリームの圧縮形式
	/// </summary>
	public enum CodecType
	{
		/// <summary>
		/// The values are explicit and skip 2 to 4, so H264 is 5. A cast from an integer in that
		/// gap gives an unnamed CodecType.
		/// </summary>
		Unknown = 0,
		SofdecPrime = 1,
		H264 = 5,
	}
}
