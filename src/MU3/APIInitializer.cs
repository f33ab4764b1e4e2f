/*
 * Registers every listed MU3 network query type with the shared CardMaker.Common initializer,
 * passing the same value 1 for each type through a private generic helper.
 */
using CardMaker.Common;

namespace CardMaker.MU3
{

	public static class APIInitializer {

		public static void initialize()
		{
			setSafix<GetGacha>();
			setSafix<GetGachaCard>();
			setSafix<GetGameTheater>();
			setSafix<GetUserCard>();
			setSafix<GetUserCharacter>();
			setSafix<GetUserData>();
			setSafix<GetUserGacha>();
			setSafix<GetUserItem>();
			setSafix<Ping>();
			setSafix<PrinterLogin>();
			setSafix<PrinterLogout>();
			setSafix<RollGacha>();
			setSafix<UpsertUserAll>();
			setSafix<UpsertUserGacha>();
			setSafix<UpsertUserPrint>();
			setSafix<UpsertUserPrintlog>();
			setSafix<UpsertUserPrintPlaylog>();
			setSafix<UpsertUserSelectGacha>();
		}

		/// <summary>
		/// A type fits here only if it has a parameterless constructor and implements both
		/// INetQuery and IURLMangling.
		/// </summary>
		private static void setSafix<T>() where T : INetQuery, IURLMangling, new()
		{
			CardMaker.Common.APIInitializer.setSafix<T> (1);
		}

	} // class

}
