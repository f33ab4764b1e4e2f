namespace CardMaker.Common
{
	public static class MU3UISetPropertyUtility
	{
		/// <summary>
		/// Stores value in current and tells whether it changed.
		/// </summary>
		public static bool SetClass<T>(ref T current, T value) where T : class
		{
			if ((null == current && null == value) || (null != current && current.Equals(value)))
			{
				return false;
			}
			current = value;
			return true;
		}
	}
}
