namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　ブック (book/*/Book.xml)。IDは Name の id (アイテムID)
	/// </summary>
	public class BookData : IIdentify
	{
		public StringID Name { get; set; }

		public BookType Type { get; set; }

		public BookData()
		{
			Name = new StringID();
			Type = BookType.FixSSR;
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
