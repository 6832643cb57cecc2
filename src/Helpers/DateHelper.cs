/*
 * Converts between DateTime values and Unix epoch time, in seconds or milliseconds, with the epoch
 * taken in UTC.
 */
using System;

namespace RaltaBex.Droid.Helpers
{
    public class DateHelper
    {
        /// <summary>
        /// The epoch value has Unspecified kind, and ToLocalTime treats that as UTC, so the result
        /// is in the device's local time.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long timestamp)
        {
            DateTime dtDateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dtDateTime = dtDateTime.AddSeconds(timestamp);
            dtDateTime = dtDateTime.ToLocalTime();
            return dtDateTime;
        }

        public static DateTime UnixTimeStampToDateTime(string _timestamp)
        {
            // Non-numeric or negative text makes Convert.ToUInt64 throw.
            long timestamp = (long)Convert.ToUInt64(_timestamp);
            return UnixTimeStampToDateTime(timestamp);
        }

        public static string DateTimeToUnixTimeStamp(DateTime dateTime)
        {
            // ToUniversalTime treats Unspecified input as local time, and the int cast drops
            // fractional seconds.
            int unixTimestamp = (int)(dateTime.ToUniversalTime().Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            return unixTimestamp.ToString();
        }

        public static long DateTimeToMilliseconds(DateTime dateTime)
        {
            DateTime universalTime = dateTime.ToUniversalTime();
            // Whole seconds multiplied by 1000, so the result always ends in 000.
            int unixTimestamp = (int)(universalTime.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
            return (long)unixTimestamp * 1000;
        }
    }
}
