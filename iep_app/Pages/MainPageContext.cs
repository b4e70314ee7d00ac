/*
 * Holds the values the preview page binds to. Each setter raises PropertyChanged with its
 * property's name, so every assignment refreshes its bindings, even one that stores the same
 * value. CurTime starts at the moment of construction. The sun times, screen values and sun state
 * keep their type defaults until the page sets them. last_update_time is a plain field, so
 * changing it raises no notification.
 */
using System;
using System.ComponentModel;
using iep_interop_main;

namespace iep_app.Pages
{
    /// <summary>
    /// Bindable state of the preview page: the clock time, today's sunrise and sunset, and the
    /// screen values for the time shown.
    /// </summary>
    internal class MainPageContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Taken once when the object is created; it changes only through the CurTime setter.
        /// </summary>
        private DateTime cur_time = DateTime.Now;
        private TimePoint sunrise_time;
        private TimePoint sunset_time;
        private int cur_color_temperature;
        private int cur_brightness;
        private int cur_contrast;
        private SunState cur_sun_state;

        /// <summary>
        /// The day the sun ring was last laid out.
        /// </summary>
        public DateTime last_update_time;

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            // The null-conditional call makes a set with no subscriber do nothing beyond storing
            // the value.
            this.PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        public DateTime CurTime
        {
            get { return this.cur_time; }
            set { this.cur_time = value; this.OnPropertyChanged("CurTime"); }
        }

        public TimePoint SunriseTime
        {
            get { return this.sunrise_time; }
            set { this.sunrise_time = value; this.OnPropertyChanged("SunriseTime"); }
        }

        public TimePoint SunsetTime
        {
            get { return this.sunset_time; }
            set { this.sunset_time = value; this.OnPropertyChanged("SunsetTime"); }
        }

        public int CurColorTemperature
        {
            get { return this.cur_color_temperature; }
            set { this.cur_color_temperature = value; this.OnPropertyChanged("CurColorTemperature"); }
        }

        public int CurBrightness
        {
            get { return this.cur_brightness; }
            set { this.cur_brightness = value; this.OnPropertyChanged("CurBrightness"); }
        }

        public int CurContrast
        {
            get { return this.cur_contrast; }
            set { this.cur_contrast = value; this.OnPropertyChanged("CurContrast"); }
        }

        public SunState CurSunState
        {
            get { return this.cur_sun_state; }
            set { this.cur_sun_state = value; this.OnPropertyChanged("CurSunState"); }
        }
    }
}
