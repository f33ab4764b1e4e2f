namespace Future
{
	/// <summary>
	/// A value a worker hands over: IsReady turns true once set has stored it (PrintLib completes
	/// one per query it runs).
	/// </summary>
	public class Future<T>
	{
		private T value_;
		private volatile bool ready_ = false;

		public bool IsReady { get { return ready_; } }

		public T Value { get { return value_; } }

		public void set(T value)
		{
			value_ = value;
			ready_ = true;
		}
	}
}
