/*
 * Holds a time of day as hour, minute and second, laid out in declared order for native interop,
 * with bool results marshaled as one byte. Arithmetic treats the day as a 24-hour circle: Add and
 * Substract wrap past midnight, and GetSpan measures forward from start to end, which InRange and
 * AtRange build on. Comparison, text output and parsing use only hours and minutes.
 */
using System;
using System.Runtime.InteropServices;

namespace iep_interop_main
{
    [StructLayout(LayoutKind.Sequential)]
    public struct TimePoint
    {
        public int hour;
        public int minute;
        public int second;


        /// <summary>
        /// Keeps only the time-of-day parts; the date and fractional seconds are dropped.
        /// </summary>
        public TimePoint(DateTime time)
        {
            hour = time.Hour;
            minute = time.Minute;
            second = time.Second;
        }

        public TimePoint(int hour, int minute, int second)
        {
            this.hour = hour;
            this.minute = minute;
            this.second = second;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsEqual(DateTime time)
        {
            // Seconds are ignored, so 08:15:59 equals any DateTime at 08:15.
            if (hour == time.Hour &&  minute == time.Minute )
            {
                return true;
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsEqual(TimePoint time)
        {
            if (hour == time.hour && minute == time.minute)
            {
                return true;
            }
            return false;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool IsLessThan(TimePoint time)
        {
            // Equal hour and minute return false, because seconds are never compared.
            if (hour < time.hour)
            {
                return true;
            }
            else if (hour > time.hour)
            {
                return false;
            }
            else
            {
                if (minute < time.minute)
                {
                    return true;
                }
            }
            return false;
        }

        public TimePoint Add(TimeSpan span)
        {

            TimePoint my_time = this;

            // Only the span's Hours, Minutes and Seconds components are used, so whole days drop
            // out; 23:59:30 plus 45 s carries to second 75, minute 60, hour 24, ending at
            // 00:00:15.
            my_time.second = span.Seconds + my_time.second;
            my_time.minute = span.Minutes + my_time.minute + my_time.second / 60;
            my_time.second = my_time.second % 60;

            my_time.hour = span.Hours + my_time.minute / 60 + my_time.hour;
            my_time.minute = my_time.minute % 60;

            my_time.hour = my_time.hour % 24;
            return my_time;
        }

        public TimePoint Substract(TimeSpan span)
        {
            TimePoint res = this;

            res.second -= span.Seconds;
            res.minute -= span.Minutes;
            res.hour -= span.Hours;

            // For non-negative spans, one borrow per field suffices: 00:00:10 minus 20 s gives
            // 23:59:50.
            if (res.second < 0)
            {
                res.second += 60;
                res.minute--;
            }

            if (res.minute < 0)
            {
                res.minute += 60;
                res.hour--;
            }

            if (res.hour < 0)
            {
                res.hour += 24;

            }
            return res;
        }

        public static TimeSpan GetSpan(TimePoint time_start, TimePoint time_end)
        {
            int temp_seconds = time_end.second - time_start.second;
            int temp_hours = time_end.hour - time_start.hour;
            int temp_minutes = time_end.minute - time_start.minute;
            // When end is earlier than start, the result wraps past midnight: 22:30 to 01:15 gives
            // -21 h and -15 min, the borrow makes 45 min and -22 h, then adding 24 yields 2:45.
            if (temp_seconds < 0)
            {
                temp_seconds = temp_seconds + 60;
                temp_minutes = temp_minutes - 1;
            }

            if (temp_minutes < 0)
            {
                temp_minutes = temp_minutes + 60;
                temp_hours = temp_hours - 1;
            }

            if (temp_hours < 0)
            {
                temp_hours = temp_hours + 24;
            }
            return new TimeSpan(temp_hours, temp_minutes, temp_seconds);
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public bool InRange(TimePoint time_start, TimeSpan time_span)
        {
            TimeSpan span = GetSpan(time_start, this);
            // Inclusive bound, so a point exactly time_span after the start counts as inside.
            return span.Ticks <= time_span.Ticks;
        }

        // how far along this value is in the range
        public double AtRange(TimePoint time_start, TimeSpan time_span)
        {
            
            TimeSpan span = GetSpan(time_start, this);
            double span2 = span.Ticks;
            // Start 22:00, span 4 h and this 23:00 give 0.25; a zero span yields infinity or NaN
            // rather than an exception.
            return span2 / time_span.Ticks;
        }

        public override string ToString()
        {
            // Seconds are omitted, so 7:05:30 prints as 07:05.
            return $"{this.hour:00}:{this.minute:00}";
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool TryParse(string s, ref TimePoint result)
        {
            if (s == null) return false;

            string[] fields = s.Split(':');
            // Exactly one colon is accepted, so an H:MM:SS string is rejected.
            if (fields.Length != 2) return false;

            int temp_hr = 0;
            int temp_minute = 0;
            if (!int.TryParse(fields[0], out temp_hr))
            {
                return false;
            }
            if (!int.TryParse(fields[1], out temp_minute))
            {
                return false;
            }

            if (temp_hr < 0 || temp_minute < 0)
            {
                return false;
            }

            if (temp_hr > 23 || temp_minute > 59)
            {
                return false;
            }

            // Seconds become zero; result is assigned only on success, so a failed parse leaves it
            // unchanged.
            result = new TimePoint(temp_hr, temp_minute, 0);
            return true;
        }

    }
}
