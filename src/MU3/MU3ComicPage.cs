/*
 * Pairs two ints, id_ and no_, in a value-type record.
 */
namespace CardMaker.MU3
{
	public struct MU3ComicPage
	{
		public int id_;

		public int no_;
	}
}
