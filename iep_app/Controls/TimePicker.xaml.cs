using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Controls
{
    /// <summary>
    /// Picks a time of day as hours and minutes. SelectedTime is the DateTime? that
    /// TimePointToDateTimeConverter and TimeSpanToDateTimeConverter give and take; only its time
    /// of day is shown and set.
    /// </summary>
    public partial class TimePicker : UserControl
    {
        public static readonly DependencyProperty SelectedTimeProperty = DependencyProperty.
            Register("SelectedTime", typeof(DateTime?), typeof(TimePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, SelectedTimeChangedCallback));

        public DateTime? SelectedTime
        {
            get => (DateTime?)GetValue(SelectedTimeProperty);
            set => SetValue(SelectedTimeProperty, value);
        }

        private bool showing;

        public TimePicker()
        {
            InitializeComponent();
            hour_cb.ItemsSource = Enumerable.Range(0, 24).Select(h => h.ToString("00")).ToList();
            minute_cb.ItemsSource = Enumerable.Range(0, 60).Select(m => m.ToString("00")).ToList();
        }

        private static void SelectedTimeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TimePicker picker = (TimePicker)d;
            DateTime? time = (DateTime?)e.NewValue;
            picker.showing = true;
            picker.hour_cb.SelectedIndex = time?.Hour ?? -1;
            picker.minute_cb.SelectedIndex = time?.Minute ?? -1;
            picker.showing = false;
        }

        private void part_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A change shown from SelectedTime is not written back to it.
            if (showing || hour_cb.SelectedIndex < 0 || minute_cb.SelectedIndex < 0)
            {
                return;
            }
            DateTime today = DateTime.Today;
            SelectedTime = new DateTime(today.Year, today.Month, today.Day, hour_cb.SelectedIndex, minute_cb.SelectedIndex, 0);
        }
    }
}
