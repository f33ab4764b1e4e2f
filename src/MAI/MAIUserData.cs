/*
 * Wraps the server user record with null-guarded accessors. Reads give empty or zero defaults, and
 * writes are skipped while the record is null. copyFrom and copyTo move clones in and out.
 * updatePlace stamps location fields from Allnet auth and the keychip.
 */
namespace CardMaker.MAI
{
	using System;
	using CardMaker.MAI.DB;

	public class MAIUserData
	{
		private UserData userData_ = new UserData();

		public MAIUserData() {
		}

		public String UserName {
			get { return userData_ != null ? userData_.userName : string.Empty; }
		}

		public bool HasFriendCode {
			get { return userData_ != null && !string.IsNullOrEmpty(userData_.friendCode); }
		}

		public String FriendCode {
			get { return userData_ != null && null != userData_.friendCode ? userData_.friendCode : string.Empty; }
		}

		public int Rating {
			get { return userData_ != null ? userData_.playerRating : 0; }
		}

		public int LastEmoneyBrand {
			get { return userData_ != null ? userData_.cmLastEmoneyBrand : 0; }
			set {
				if (null == userData_) {
					return;
				}
				userData_.cmLastEmoneyBrand = value;
			}
		}

		public int LastEmoneyCredit {
			get { return userData_ != null ? userData_.cmLastEmoneyCredit : 0; }
			set {
				if (null == userData_) {
					return;
				}
				userData_.cmLastEmoneyCredit = value;
			}
		}

		public void copyFrom(UserData srcUserData) {
			if (null == srcUserData) {
				return;
			}
			// A null source keeps the current record.
			this.userData_ = srcUserData.Clone();
		}

		public void copyTo(out UserData dstUserData) {
			dstUserData = this.userData_.Clone();
		}

		public void updatePlace() {
			userData_.lastPlaceId = (int) AMDaemon.Allnet.Auth.LocationId;
			userData_.lastPlaceName = AMDaemon.Allnet.Auth.LocationName;
			userData_.lastRegionId = AMDaemon.Allnet.Auth.RegionCode;
			// Only the first region name is stored.
			userData_.lastRegionName = AMDaemon.Allnet.Auth.RegionNames[0];
			userData_.lastClientId = AMDaemon.System.KeychipId.ShortValue;
		}

		public static RateColorID getRatingColorID(int rating) {
			var colorId = RateColorID.Invalid;
			// Walks enum values in ascending order and keeps the last valid color whose rate is at
			// or below the rating, stopping at the first higher one. With thresholds 0, 1000 and
			// 2000, a rating of 1500 picks the second color. If none qualifies, the result is
			// Invalid.
			foreach (RateColorID nextColor in Enum.GetValues(typeof(RateColorID))) {
				if (!RateColorIDEnum.IsValid(nextColor)) {
					continue;
				}
				int nextRate = RateColorIDEnum.GetRate(nextColor);
				if (nextRate <= rating) {
					colorId = nextColor;
				} else {
					break;
				}
			}
			return colorId;
		}
	}
}
