/*
 * Bridges TimePoint and DateTime for time pickers: a TimePoint is shown as that time of day on
 * today's date, and a picked DateTime is turned back into a TimePoint by TimePoint's own DateTime
 * constructor. Convert gives UnsetValue for null and null for any other non-TimePoint, which
 * clears a DateTime? target. ConvertBack turns null or a non-DateTime into TimePoint(0, 0, 0).
 */
using iep_app;
using iep_interop_main;
using System;
using System.Windows;
using System.Windows.Data;

namespace iep_app
{
    /// <summary>
    /// TimePoint型をDateTime型に変換する
    /// </summary>
    [ValueConversion(typeof(TimePoint), typeof(DateTime?))]
    public class TimePointToDateTimeConverter : IValueConverter
    {
        /// <summary>
        /// TimePointをDateTimeに変換する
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
            if (value is TimePoint)
            {
                TimePoint tp = (TimePoint)value;
                // The date part is taken from the clock at each call, so the result depends on
                // when the binding refreshes; only hour, minute and second come from the
                // TimePoint.
                DateTime now = DateTime.Now;

                // The DateTime constructor needs hour 0-23 and minute and second 0-59 and throws
                // ArgumentOutOfRangeException outside them.
                return new DateTime(now.Year, now.Month, now.Day, tp.hour, tp.minute, tp.second);
            }
            return null;
        }

        /// <summary>
        /// DateTimeをTimePointに変換する（年月日の部分は無視する）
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
                return new TimePoint(0, 0, 0);
            }
            if (!(value is DateTime))
            {
                return new TimePoint(0, 0, 0);
            }

            DateTime dt = (DateTime)value;

            return new TimePoint(dt);
        }

        static TimePointToDateTimeConverter instance = new TimePointToDateTimeConverter();
        /// <summary>
        /// インスタンスを取得する
        /// </summary>
        public static TimePointToDateTimeConverter Instance { get { return instance; } }
    }
}
