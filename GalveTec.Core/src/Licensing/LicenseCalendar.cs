/*
 * Maps instants to calendar days on Istanbul wall-clock time, so license date checks share one day
 * boundary whatever the machine's own time zone is. The zone is looked up once, when the class is
 * first used.
 */
using System;

namespace GalveTec.Core.Licensing
{
    public static class LicenseCalendar
    {
        private static readonly TimeZoneInfo Istanbul = FindIstanbul();
        public static DateOnly Today => Day(DateTimeOffset.UtcNow);
        /// <summary>
        /// The instant is converted to Istanbul time before its date is taken, so at +3 hours an
        /// instant of 22:30 UTC falls on the next calendar day.
        /// </summary>
        public static DateOnly Day(DateTimeOffset instant) => DateOnly.FromDateTime(TimeZoneInfo.ConvertTime(instant, Istanbul).DateTime);
        private static TimeZoneInfo FindIstanbul()
        {
            foreach (var id in new[] { "Europe/Istanbul", "Turkey Standard Time" })
                try { return TimeZoneInfo.FindSystemTimeZoneById(id); }
                catch (TimeZoneNotFoundException) { }
                catch (InvalidTimeZoneException) { }
            // The IANA id is tried first, then the Windows id. Lookup failures are swallowed, and
            // if neither id resolves, a fixed +3 hour zone with no daylight saving is used.
            return TimeZoneInfo.CreateCustomTimeZone("GalveTec.Istanbul", TimeSpan.FromHours(3), "Istanbul", "Istanbul");
        }
    }
}
