namespace CardMaker.MU3.DataStudio
{
	/// <summary>
	///　major.minor.release のバージョン
	/// </summary>
	public class Version
	{
		public int major { get; set; }

		public int minor { get; set; }

		public int release { get; set; }

		/// <summary>
		///　major*1000000 + minor*1000 + release。例えば 1.11.0 は 1011000
		/// </summary>
		public uint GetCode()
		{
			uint code = 0;
			code += (uint)major * 1000 * 1000;
			code += (uint)minor * 1000;
			code += (uint)release;
			return code;
		}
	}
}
