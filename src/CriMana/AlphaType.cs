namespace CriMana
{
	/// <summary>
	/// アルファチャンネルの状態フラグ
	/// </summary>
	public enum AlphaType
	{
		/// <summary>
		/// 全画素が不透明
		/// </summary>
		CompoOpaq = 0,
		/// <summary>
		/// The values 0 to 3 are set explicitly. Of the four, only this member carries no comment.
		/// </summary>
		CompoAlphaFull = 1,
		/// <summary>
		/// アルファが 0, 128, 255 のいずれか
		/// </summary>
		CompoAlpha3Step = 2,
		/// <summary>
		/// 256段階のアルファ値
		/// </summary>
		CompoAlpha32Bit = 3,
	}
}
