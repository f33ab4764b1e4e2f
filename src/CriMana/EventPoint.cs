using System;

namespace CriMana
{
	/// <summary>
	/// イベントポイント情報
	/// </summary>
	public struct EventPoint
	{
		/// <summary>
		/// キュー名
		/// </summary>
		public IntPtr cueName;
		/// <summary>
		/// キュー名文字列長
		/// </summary>
		public uint cueNameSize;
		/// <summary>
		/// 再生経過時間
		/// </summary>
		public ulong time;
		/// <summary>
		/// タイムユニット
		/// </summary>
		public ulong tunit;
		/// <summary>
		/// イベントタイプ
		/// </summary>
		public Int32 type;
		/// <summary>
		/// イベントパラメータ文字列
		/// </summary>
		public IntPtr paramString;
		/// <summary>
		/// イベントパラメータ文字列長
		/// </summary>
		public uint paramStringSize;
		/// <summary>
		/// コールバック呼び出し回数
		/// </summary>
		public uint cntCallback;
	}
}
