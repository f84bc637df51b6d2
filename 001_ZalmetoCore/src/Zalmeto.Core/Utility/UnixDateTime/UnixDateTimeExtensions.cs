/*
 * Converts a DateTime to whole Unix seconds; local and unspecified times are first shifted to UTC.
 */
using System;

namespace Zalmeto.Core.Utility.UnixDateTime
{
    public static class UnixDateTimeExtensions
    {
        public static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        public static long ToUnixTime(this DateTime time)
        {
            return (long)(time.ToUniversalTime() - Epoch).TotalSeconds;
        }
    }
}
