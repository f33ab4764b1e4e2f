namespace CardMaker.Common
{
	/// <summary>
	/// A counter set with whole numbers only.
	/// </summary>
	public class MU3UICounterInt : MU3UICounter
	{
		public new int Counter
		{
			get { return CounterAsInt; }
			set { CounterAsInt = value; }
		}
	}
}
