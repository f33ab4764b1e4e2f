// Stand-in for AMDaemon.Abaas.Log: the error-log upload service, which this machine does not have.
namespace AMDaemon.Abaas
{
    public static class Log
    {
        public static bool IsAvailable { get { return false; } }

        public static bool PutErrorMessage(string message)
        {
            return false;
        }
    }
}
