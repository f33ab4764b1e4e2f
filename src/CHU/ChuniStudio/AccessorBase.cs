namespace CardMaker.CHU.ChuniStudio
{
	/// <summary>
	/// IdentifyをそのままDeserializeするとアレなので.
	/// データアクセス用にクラスベースで用意しておく.
	/// </summary>
	public class AccessorBase
	{
		/// <summary>
		/// パスを付加する(AddressableだとStreamingAssetsフォルダへのパスが変わるので).
		/// </summary>
		/// <param name="parentPath">Parent path.</param>
		public virtual void AddPath(string parentPath) {}

		/// <summary>
		/// Identify互換の取得関数.
		/// </summary>
		/// <returns>The i.</returns>
		public virtual int GetID() { return -1; }

		/// <summary>
		/// Identify互換の取得関数.
		/// </summary>
		/// <returns><c>true</c> if this instance is invalid; otherwise, <c>false</c>.</returns>
		public virtual bool IsInvalid() { return false; }
	}
}
