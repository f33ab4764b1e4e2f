namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　ガチャチケット (gachaticket/*/GachaTicket.xml)。IDは Name の id (アイテムID)
	/// </summary>
	public class GachaTicketData : IIdentify
	{
		public StringID Name { get; set; }

		/// <summary>
		///　使えるガチャ (id がガチャID)
		/// </summary>
		public StringID GachaName { get; set; }

		/// <summary>
		///　1枚で引ける回数
		/// </summary>
		public int GachaShotCount { get; set; }

		public GachaTicketData()
		{
			Name = new StringID();
			GachaName = new StringID();
			GachaShotCount = 0;
		}

		public int GetID()
		{
			return Name.id;
		}

		public bool IsInvalid()
		{
			return !Name.IsValid();
		}
	}
}
