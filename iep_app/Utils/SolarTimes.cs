/*
 * Computes local sunrise and sunset times for a location and date with a standard approximate
 * solar algorithm, using a zenith of 90.83°. Calculate runs CalculateSolarTime once for sunrise
 * and once for sunset. It returns hour and minute in the date's own UTC offset, plus flags for the
 * sun never setting (polar day) or never rising (polar night).
 */
using iep_interop_main;
using System;

namespace iep_app.Utils
{
    internal struct SolarTimes
    {
        public TimePoint sunrise, sunset;
        public bool is_polar_day, is_polar_night;

        public SolarTimes(
            TimePoint Sunrise,
            TimePoint Sunset,
            bool Is_polar_day,
            bool Is_polar_night)
        {
            sunrise = Sunrise;
            sunset = Sunset;
            is_polar_day = Is_polar_day;
            is_polar_night = Is_polar_night;
        }
    }

    internal class GetSolarTime
    {
        private static double DegreesToRadians(double degree)
        {
            return degree * Math.PI / 180.0;
        }

        private static double RadiansToDegrees(double radians)
        {
            return radians * 180.0 / Math.PI;
        }

        /// <summary>
        /// Folds a value into [from, to). For example, Wrap(370, 0, 360) gives 10 and Wrap(-30, 0,
        /// 360) gives 330.
        /// </summary>
        private static double Wrap(double value, double from, double to)
        {
            if (value < from)
                return to - ((from - value) % (to - from));
            else
                return from + ((value - from) % (to - from));
        }

        private static Tuple<TimePoint, bool> CalculateSolarTime(
            Location location,
            DateTimeOffset date,
            double zenith,
            bool isSunrise)
        {
            // The earth turns 15° per hour, so longitude 120 gives an 8 hour offset.
            var lngHour = location.longitude / 15;

            // Estimates the event as a fractional day of the year, using 6 h local time for
            // sunrise and 18 h for sunset.
            var t = date.DayOfYear + ((isSunrise ? 6 : 18) - lngHour) / 24;
            var M = (0.9856 * t) - 3.289;

            var L =
                M +
                (1.916 * Math.Sin(DegreesToRadians(M))) +
                (0.020 * Math.Sin(2 * DegreesToRadians(M))) +
                282.634;
            L = Wrap(L, 0, 360);

            // Atan returns -90..90°, so the right ascension is moved into the same 90° quadrant as
            // the true longitude L before it is converted to hours.
            var RA = Wrap(RadiansToDegrees(Math.Atan(0.91764 * Math.Tan(DegreesToRadians(L)))), 0, 360);
            var Lquadrant = Math.Floor(L / 90) * 90;
            var RAquadrant = Math.Floor(RA / 90) * 90;
            RA += (Lquadrant - RAquadrant);
            RA /= 15;

            var sinDec = 0.39782 * Math.Sin(DegreesToRadians(L));
            var cosDec = Math.Cos(Math.Asin(sinDec));

            var cosH =
                (Math.Cos(DegreesToRadians(zenith)) - sinDec * Math.Sin(DegreesToRadians(location.latitude))) /
                (cosDec * Math.Cos(DegreesToRadians(location.latitude)));

            // For sunrise, cosH <= -1 means the sun stays above the horizon all day. For sunset,
            // cosH >= 1 means it never rises. Calculate stores these as is_polar_day and
            // is_polar_night.
            bool is_polar = isSunrise ? cosH <= -1 : cosH >= 1;

            // Clamping keeps Acos defined, so a time is still returned in polar cases and the
            // flags are what mark it.
            cosH = Math.Min(1, Math.Max(-1, cosH));

            var H = isSunrise
                ? 360 - RadiansToDegrees(Math.Acos(cosH))
                : RadiansToDegrees(Math.Acos(cosH));
            H /= 15;

            var T = H + RA - (0.06571 * t) - 6.622;

            var UT = T - lngHour;
            UT = Wrap(UT, 0, 24);

            // Adds the date's offset and wraps to one day. UT 22.5 with +8 h gives 30.5, which
            // wraps to 6.5, which is 06:30.
            var localTime = Wrap(UT + date.Offset.TotalHours, 0, 24);
            var time = TimeSpan.FromHours(localTime);
            // Minutes are truncated, not rounded, and seconds are always 0.
            return new Tuple<TimePoint, bool>(new TimePoint(time.Hours, time.Minutes, 0), is_polar);
        }

        /// <summary>
        /// The date's DayOfYear and Offset both feed the calculation, so the same instant given
        /// with a different offset can produce different times.
        /// </summary>
        public static SolarTimes Calculate(Location location, DateTimeOffset date)
        {
            var sunrise = CalculateSolarTime(location, date, 90.83, true);
            var sunset = CalculateSolarTime(location, date, 90.83, false);
            return new SolarTimes(sunrise.Item1, sunset.Item1, sunrise.Item2, sunset.Item2);
        }
    }
}
