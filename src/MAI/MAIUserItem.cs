/*
 * Wraps one server item record, exposing its kind and ID and a changed flag. Constructing and
 * cloning copy the inner record. Kind and ID give the sort order MAIUser uses for its item list.
 */
namespace CardMaker.MAI
{
	using CardMaker.MAI.MaiStudio;
	using CardMaker.MAI.DB;
	using CardMaker.Common;
	using CardMaker.Common.Sound;
	using AMDaemon;

	public class MAIUserItem {
		private bool isChanged_;
		private UserItem userItem_ = new UserItem();

		public MAIUserItem() {
		}

		public MAIUserItem(UserItem userItem) {
			if (null == userItem) {
				return;
			}
			this.userItem_ = userItem.Clone();
		}

		public MAIUserItem Clone() {
			MAIUserItem userItem = (MAIUserItem) MemberwiseClone();
			userItem.userItem_ = userItem.userItem_.Clone();
			return userItem;
		}

		public PacketDefine.ITEMKIND Kind {
			get { return (PacketDefine.ITEMKIND) userItem_.itemKind; }
		}

		public int ID {
			get { return userItem_.itemId; }
		}

#region NewFlag
		private void setChanged() {
			isChanged_ = true;
		}

		public void clearChanged() {
			isChanged_ = false;
		}

		public bool IsChanged {
			get { return isChanged_; }
		}
#endregion
	}
}
