namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　文字列ID (id と表示文字列の組)
	/// </summary>
	public class StringID
	{
		/// <summary>
		///　無効IDを表す値
		/// </summary>
		public const int InvalidID = -1;

		public int id { get; set; }

		public string str { get; set; }

		public StringID()
		{
			id = InvalidID;
			str = string.Empty;
		}

		public StringID(int id, string str)
		{
			this.id = id;
			this.str = str;
		}

		public int GetID()
		{
			return id;
		}

		/// <summary>
		///　-1 より大きい id は有効 (0 も有効)
		/// </summary>
		public bool IsValid()
		{
			return InvalidID < id;
		}
	}
}
