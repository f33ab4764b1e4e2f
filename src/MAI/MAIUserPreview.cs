/*
 * Holds the pre-login preview: name, rating, login state, last data version and a selling-card
 * flag. copyFrom fills everything from the server response except the selling-card flag.
 */
namespace CardMaker.MAI
{
	using CardMaker.Common;

	public class MAIUserPreview
	{
		private string userName_ = string.Empty;
		private int rating_;
		private bool isLogin_;
		private Version lastDataVersion_ = new Version();
		private bool isExistSellingCard_;

		public MAIUserPreview() {
		}

		public string UserName {
			get { return userName_; }
		}

		public int Rating {
			get { return rating_; }
		}

		public bool IsLogin {
			get { return isLogin_; }
		}

		public Version LastDataVersion {
			get { return lastDataVersion_; }
		}

		public bool IsExistSellingCard {
			get { return isExistSellingCard_; }
		}

		public void clear() {
			// Resets only the name. Rating, login state and version keep their old values.
			userName_ = string.Empty;
		}

		public void copyFrom(GetUserPreviewResponse userPreview) {
			userName_ = userPreview.userName;
			rating_ = userPreview.rating;
			isLogin_ = userPreview.isLogin;
			// The version string goes through TryParse straight into the field, so the field ends
			// up with whatever TryParse produces.
			Version.TryParse(userPreview.lastDataVersion, out lastDataVersion_);
		}
	}
}
