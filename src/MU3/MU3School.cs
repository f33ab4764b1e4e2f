namespace CardMaker.MU3 {
	/// <summary>
	/// School filter of the card list. Any other filter value is a school id (StringID.id).
	/// </summary>
	public static class MU3School {
		public enum Type {
			/// <summary>
			/// 絞り込みなし (the filter dialog's "no filter" entry has id -1)
			/// </summary>
			ALL = -1,
		}
	}
}
