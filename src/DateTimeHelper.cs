/*
 * Converts Java or JavaScript millisecond counts to DateTime: multiplying by
 * TimeSpan.TicksPerMillisecond turns milliseconds into 100-nanosecond ticks, which are added to
 * the Unix epoch shifted by +8 or -5 hours.
 */
using System;

namespace EasyTrackerDomainModel
{
    public class DateTimeHelper
    {
        public static DateTime ConvertJavaTicks2DateTime(long javaTicks)
        {

            var epoch = new DateTime(1970, 1, 1).AddHours(8);
            // For example, 3600000 ms becomes 36000000000 ticks, which is one hour, so the result
            // is 09:00 on the epoch day.
            return epoch.Add(new TimeSpan(javaTicks * TimeSpan.TicksPerMillisecond));
        }

        public static DateTime ConfertJSTicks2DateTime(long jsTicks)
        {
            var epoch = new DateTime(1970, 1, 1).AddHours(-5);
            return epoch.Add(new TimeSpan(jsTicks * TimeSpan.TicksPerMillisecond));
        }
    }
}
