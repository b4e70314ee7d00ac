/*
 * Lets a DateTime time picker edit a TimeSpan: the span's hours, minutes and seconds are placed on
 * today's date, and a picked time is read back as hours and minutes only. ConvertBack enforces a
 * floor of 25 minutes, so any picked time before 00:25 comes back as 25 minutes. Null or
 * non-DateTime input returns a zero span without that floor.
 */
using System;
using System.Windows;
using System.Windows.Data;
using iep_app;

namespace iep_app
{
    /// <summary>
    /// TimeSpan型をDateTime型に変換する
    /// </summary>
    [ValueConversion(typeof(TimeSpan), typeof(DateTime?))]
    public class TimeSpanToDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// TimeSpanをDateTimeに変換する
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
            if(value is TimeSpan)
            {
                TimeSpan ts = (TimeSpan)value;
                DateTime now = DateTime.Now;

                // The components range over 0-23, 0-59 and 0-59, which keeps the DateTime
                // constructor in range; the date comes from the clock at each call.
                return new DateTime(now.Year, now.Month, now.Day, ts.Hours, ts.Minutes, ts.Seconds);
            }
            return null;
        }

        /// <summary>
        /// DateTimeをTimeSpanに変換する（年月日の部分は無視する）
        /// </summary>
        /// <param name="value"></param>
        /// <param name="targetType"></param>
        /// <param name="parameter"></param>
        /// <param name="culture"></param>
        /// <returns></returns>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return new TimeSpan(0,0,0);
            }
            if (!(value is DateTime))
            {
                return new TimeSpan(0, 0, 0);
            }

            DateTime dt = (DateTime)value;

            // Seconds are dropped: 00:40:30 gives 40 minutes.
            TimeSpan ts = new TimeSpan(dt.Hour, dt.Minute,0);

            // 変換時間タイマの最小は25分でアプリ開発者と合意している
            if (ts.TotalMinutes < 25) ts = TimeSpan.FromMinutes(25);

            // A picked 00:10 returns 25 minutes; 01:30 returns 90 minutes unchanged.
            return ts; 
        }

        static TimeSpanToDateTimeConverter instance = new TimeSpanToDateTimeConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static TimeSpanToDateTimeConverter Instance { get { return instance; } } 
    }
}
