/*
 * Holds one comic volume copied from a GameTheater network object. copyFrom fills the ID, title
 * and start and end times, then builds the page array from the sub-theater list sorted by no_,
 * which getPage indexes.
 */
using System;
using CardMaker.Common;

namespace CardMaker.MU3
{
	public class MU3ComicVolume
	{
		private int			volumeId_;
		private int			registId_;
		private string		volumeName_;
		private DateTime	startDate_;
		private DateTime	endDate_;
		private MU3ComicPage[] pages_;

		public MU3ComicVolume()
		{
		}

		/// <summary>巻ID</summary>
		public int ID { get { return volumeId_; } }
		/// <summary>登録ID</summary>
		public int RegistId { get { return registId_; } set { registId_ = value; } }
		/// <summary>巻名</summary>
		public string Title { get { return volumeName_; } }
		/// <summary>開始日時</summary>
		public DateTime StartDate { get { return startDate_; } }
		/// <summary>終了日時</summary>
		public DateTime EndDate { get { return endDate_; } }

		/// <summary>ページの総数</summary>
		public int NumPages { get { return pages_ != null ? pages_.Length : 0; } }

		/// <summary>ページを取得</summary>
		public MU3ComicPage getPage( int page )
		{
			// Indexes the sorted array directly, so an index outside 0 to NumPages - 1 throws, as
			// does any call while pages_ is null.
			return pages_[page];
		}

		/// <summary>ネットワークデータからコピー</summary>
		public void copyFrom( GameTheater volume )
		{
			volumeId_ = volume.theaterId;
			volumeName_ = volume.theaterName;
			startDate_ = NetPacketUtil.toDateTime( volume.startDate );
			endDate_ = NetPacketUtil.toDateTime( volume.endDate );

			// A null list leaves pages_ unchanged, which is null for a fresh instance and reported
			// by NumPages as 0.
			if( volume.gameSubTheaterList != null ) {
				pages_ = new MU3ComicPage[volume.gameSubTheaterList.Length];
				for( int i = 0; i < volume.gameSubTheaterList.Length; ++i ) {
					pages_[i].id_ = volume.gameSubTheaterList[i].id;
					pages_[i].no_ = volume.gameSubTheaterList[i].no;
				}
				// Sorts ascending by no_; for example, entries with no_ 3, 1, 2 end up ordered 1,
				// 2, 3.
				Array.Sort( pages_, ( x0, x1 ) => x0.no_ - x1.no_ );
			}
		}
	}
}
