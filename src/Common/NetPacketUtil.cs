using System;
using System.Globalization;

namespace CardMaker.Common
{
    /// <summary>
    /// Date formats and small fixes of the packets. Dates go out as local time,
    /// "yyyy-MM-dd HH:mm:ss".
    /// </summary>
    public static class NetPacketUtil
    {
        public const string DateTimeFormat = "yyyy-MM-dd HH:mm:ss";
        public const string DateFormat = "yyyy-MM-dd";

        public static DateTime LocalNow
        {
            get { return DateTime.Now; }
        }

        /// <summary>
        /// The API name and the user the request is for, e.g. "GetUserDataApi#1".
        /// </summary>
        public static string getUserAgent(int gameID, INetQuery query)
        {
            return string.Format("{0}#{1}", query.URL, query.UserID);
        }

        /// <summary>
        /// A missing string from the server reads as empty.
        /// </summary>
        public static string correct(string str)
        {
            return (null == str) ? string.Empty : str;
        }

        public static string toString(DateTime dateTime)
        {
            return dateTime.ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// An empty or unreadable string gives DateTime.MinValue.
        /// </summary>
        public static DateTime toDateTime(string str)
        {
            DateTime dateTime;
            if (string.IsNullOrEmpty(str) || !DateTime.TryParse(str, CultureInfo.InvariantCulture, DateTimeStyles.AssumeLocal, out dateTime))
            {
                return DateTime.MinValue;
            }
            return dateTime;
        }

        /// <summary>
        /// The time as the logs count it: local time.
        /// </summary>
        public static DateTime toLogDateTime(DateTime dateTime)
        {
            return dateTime;
        }

        /// <summary>
        /// The day a log belongs to, where the day begins at changeHour o'clock: with 7, 6:59 on
        /// the 2nd still belongs to the 1st.
        /// </summary>
        public static string toLogDateString(DateTime dateTime, int changeHour = 0)
        {
            return toLogDateTime(dateTime).AddHours(-changeHour).ToString(DateFormat, CultureInfo.InvariantCulture);
        }

        public static string toLogTimeString(DateTime dateTime)
        {
            return toLogDateTime(dateTime).ToString(DateTimeFormat, CultureInfo.InvariantCulture);
        }
    }
}
