/*
 * Holds the app's live settings as bindable properties, each backed by a DynamicValue that pairs
 * the current value with an is_changed flag, and keeps them in step with the IepInterOpSetting
 * store. Loading goes through ReadDynamicInfo, which sets state to Initializing or Reading so that
 * the property setters update values and raise PropertyChanged without flagging anything, and then
 * leaves state at Setting. From then on, a setter that really changes a value flags it and starts
 * a 100 ms save timer; each tick calls WriteDynamicInfo, and the timer stops only when no flag is
 * left. A 60-second read timer reloads every field whose flag is clear, so changes made outside
 * show up without discarding unsaved edits. Some setters also keep pairs in order: night color
 * temperature and brightness at or below the day values, and the time limit minimum not after the
 * maximum.
 */
using iep_interop_main;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace iep_app
{
    /// <summary>
    /// Every public setter raises PropertyChanged with its own property name, even when the
    /// assigned value equals the stored one, so bindings refresh either way. Saving is driven by
    /// the is_changed flags, not by this event.
    /// </summary>
    internal class DynamicContext : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by each setter after its value, and any paired value it pulls along, has been
        /// updated; it is null while nothing is subscribed, which is why each setter checks it
        /// first.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        #region update_timer
        /// <summary>
        /// Started by SetIsChangedTrue whenever an edit is flagged. Its tick writes all flagged
        /// values and stops the timer only once WriteDynamicInfo reports nothing pending, so failed
        /// writes are retried on every interval.
        /// </summary>
        DispatcherTimer save_setting_timer = new();
        /// <summary>
        /// Runs for the object's whole life at a 60-second interval and pulls values back from the
        /// store.
        /// </summary>
        DispatcherTimer read_setting_timer = new();
        #endregion

        #region timer_func
        /// <summary>
        /// Set to true whenever any setter actually changes a value, in every state, including
        /// during loads and resets. Nothing in this class sets it back to false.
        /// </summary>
        public bool should_update = true;

        /// <summary>
        /// Flags a value for saving only in the Setting state. During ReadDynamicInfo the state is
        /// Initializing or Reading, so values just loaded from the store are not written back to
        /// it. The flag alone saves nothing; starting the timer is what makes the next tick write
        /// it.
        /// </summary>
        void SetIsChangedTrue<T>(DynamicValue<T> dynamic_value) where T : new()
        {
            if(state == DynamicContextState.Setting)
            {
                dynamic_value.is_changed = true;
                save_setting_timer.Start();
            }
        }

        /// <summary>
        /// Assigns only when the value differs, so assigning the same value again flags nothing and
        /// starts no save. The bool, int and TimeSpan overloads compare with !=, while the
        /// TimePoint, Location and StringValue overloads below compare with the type's IsEqual
        /// method.
        /// </summary>
        void SetShouldUpdateTrue(DynamicValue<bool> dynamic_value, bool value)
        {
            if (dynamic_value.value != value)
            {
                should_update = true;
                dynamic_value.value = value;
                SetIsChangedTrue(dynamic_value);
            }
        }

        void SetShouldUpdateTrue(DynamicValue<int> dynamic_value, int value)
        {
            if (dynamic_value.value != value)
            {
                should_update = true;
                dynamic_value.value = value;
                SetIsChangedTrue(dynamic_value);
            }
        }

        void SetShouldUpdateTrue(DynamicValue<TimeSpan> dynamic_value, TimeSpan value)
        {
            if (dynamic_value.value != value)
            {
                should_update = true;
                dynamic_value.value = value;
                SetIsChangedTrue(dynamic_value);
            }
        }

        /// <summary>
        /// TimePoint values are compared with IsEqual; when it reports equal, the stored value is
        /// kept and nothing is flagged.
        /// </summary>
        void SetShouldUpdateTrue(DynamicValue<TimePoint> dynamic_value, TimePoint value)
        {
            if (!dynamic_value.value.IsEqual(value))
            {
                should_update = true;
                dynamic_value.value = value;
                SetIsChangedTrue(dynamic_value);
            }
        }

        void SetShouldUpdateTrue(DynamicValue<Location> dynamic_value, Location value)
        {
            if (!dynamic_value.value.IsEqual(value))
            {
                should_update = true;
                dynamic_value.value = value;
                SetIsChangedTrue(dynamic_value);
            }
        }

        /// <summary>
        /// Used by the string-backed properties, whose setters wrap the incoming string in a new
        /// StringValue before this comparison runs.
        /// </summary>
        void SetShouldUpdateTrue(DynamicValue<StringValue> dynamic_value, StringValue value)
        {
            if (!dynamic_value.value.IsEqual(value))
            {
                should_update = true;
                dynamic_value.value = value;
                SetIsChangedTrue(dynamic_value);
            }
        }

        #endregion

        #region dynamic_data_field
        /// <summary>
        /// Each DynamicValue carries the current value and an is_changed flag. A set flag means the
        /// value holds an edit not yet written to the store: ReadDynamicInfo skips such fields, and
        /// WriteDynamicInfo clears the flag only after a successful write.
        /// </summary>
        DynamicValue<int> day_color_temp = new DynamicValue<int>();
        DynamicValue<int> night_color_temp = new DynamicValue<int>();
        DynamicValue<int> day_brightness = new DynamicValue<int>();
        DynamicValue<int> night_brightness = new DynamicValue<int>();
        DynamicValue<int> day_contrast = new DynamicValue<int>();
        DynamicValue<int> night_contrast = new DynamicValue<int>();
        DynamicValue<TimeSpan> trans_dura = new DynamicValue<TimeSpan>();
        DynamicValue<int> trans_offset = new DynamicValue<int>();
        DynamicValue<bool> is_manual_mode = new DynamicValue<bool>();
        DynamicValue<TimePoint> sunrise_time = new DynamicValue<TimePoint>();
        DynamicValue<TimePoint> sunset_time = new DynamicValue<TimePoint>();
        DynamicValue<Location> cur_location = new DynamicValue<Location>();
        DynamicValue<bool> is_enable_forbidden_at_fullscreen = new DynamicValue<bool>();
        DynamicValue<bool> is_enable_forbidden_at_color_software = new DynamicValue<bool>();
        DynamicValue<bool> is_enable_time_limit = new DynamicValue<bool>();
        DynamicValue<bool> is_enable_ambient_light_detect = new DynamicValue<bool>();
        DynamicValue<bool> is_enable_usage_record = new DynamicValue<bool>();
        DynamicValue<bool> is_enable_eye_usage_time_warn = new DynamicValue<bool>();
        DynamicValue<bool> is_enable_distance_warn = new DynamicValue<bool>();
        DynamicValue<bool> is_enable_dark_warn = new DynamicValue<bool>();
        DynamicValue<TimePoint> time_limit_min = new DynamicValue<TimePoint>();
        DynamicValue<TimePoint> time_limit_max = new DynamicValue<TimePoint>();
        DynamicValue<TimeSpan> busy_interval = new DynamicValue<TimeSpan>();
        DynamicValue<int> distance_threshold = new DynamicValue<int>();
        /// <summary>
        /// The string fields hold StringValue wrappers; their public properties convert to string
        /// with GetString and back with the StringValue constructor.
        /// </summary>
        DynamicValue<StringValue> active_scene = new DynamicValue<StringValue>();
        DynamicValue<int> scene_type = new DynamicValue<int>();
        DynamicValue<StringValue> left_eye_check_result = new DynamicValue<StringValue>();
        DynamicValue<StringValue> right_eye_check_result = new DynamicValue<StringValue>();
        DynamicValue<StringValue> current_theme = new DynamicValue<StringValue>();
        #endregion

        #region dynamic_data_function
        /// <summary>
        /// Setting the day value stores it, then pulls the night value down if it is now higher,
        /// then refreshes the tooltip on the setting page's day color temperature control.
        /// </summary>
        public int DayColorTemp
        {
            get { return day_color_temp.value; }
            set
            {
                SetShouldUpdateTrue(day_color_temp, value);
                // Keeps night at or below day. Example: day 6500, night 6000, set day to 5000: day
                // becomes 5000, 6000 > 5000 so NightColorTemp is set to 5000, whose own check 5000
                // < 5000 fails and ends the chain.
                if(night_color_temp.value > value)
                {
                    // Goes through the property, not the field, so the night setter runs too: it
                    // flags night in the Setting state, raises its event and updates the night
                    // tooltip.
                    NightColorTemp = value;
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DayColorTemp"));

                // warn daytime color temperature if value perform default
                var main_window = Application.Current.MainWindow as MainWindow;
                // When the main window is not a MainWindow or its setting_page is not a
                // SettingPage, only the value and the event are updated and no tooltip is touched.
                if(main_window?.setting_page is Pages.SettingPage sp)
                {
                    // 6600 is the boundary: below it the tooltip is cleared, exactly 6600 shows
                    // the SettingPage_ColorTempWarnDefault resource, and above it the
                    // SettingPage_ColorTempWarnBule resource. TryFindResource returns null for a
                    // missing key, which also leaves no tooltip.
                    if(day_color_temp.value < 6600)
                    {
                        sp.day_color_temp_sp.ToolTip = null;
                    }else if(day_color_temp.value == 6600)
                    {
                        sp.day_color_temp_sp.ToolTip = Application.Current.TryFindResource("SettingPage_ColorTempWarnDefault");
                    }
                    else
                    {
                        sp.day_color_temp_sp.ToolTip = Application.Current.TryFindResource("SettingPage_ColorTempWarnBule");
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of DayColorTemp: raising the night value above the day value lifts the day value
        /// to match. Example: day 5000, set night to 5500; DayColorTemp becomes 5500 and night
        /// stays 5500.
        /// </summary>
        public int NightColorTemp
        {
            get { return night_color_temp.value; }
            set
            {
                SetShouldUpdateTrue(night_color_temp, value);
                if (day_color_temp.value < value)
                {
                    // Runs the day setter, so the day value is flagged and the day tooltip is
                    // refreshed along with the night one.
                    DayColorTemp = value;
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("NightColorTemp"));

                // warn nighttime color temperature if value perform default
                var main_window = Application.Current.MainWindow as MainWindow;
                // Same 6600 thresholds as the day tooltip, applied to the night control.
                if (main_window?.setting_page is Pages.SettingPage sp)
                {
                    if (night_color_temp.value < 6600)
                    {
                        sp.night_color_temp_sp.ToolTip = null;
                    }
                    else if (night_color_temp.value == 6600)
                    {
                        sp.night_color_temp_sp.ToolTip = Application.Current.TryFindResource("SettingPage_ColorTempWarnDefault");
                    }
                    else
                    {
                        sp.night_color_temp_sp.ToolTip = Application.Current.TryFindResource("SettingPage_ColorTempWarnBule");
                    }
                }
            }
        }

        /// <summary>
        /// Same pairing as the color temperatures: night brightness is pulled down to the day value
        /// when the day value drops below it. Example: day 80, night 60, set day to 50 and night
        /// becomes 50.
        /// </summary>
        public int DayBrightness
        {
            get { return day_brightness.value; }
            set
            {
                SetShouldUpdateTrue(day_brightness, value);
                if (night_brightness.value > value)
                {
                    NightBrightness = value;
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DayBrightness"));
            }
        }

        /// <summary>
        /// Raising night brightness above day brightness lifts day brightness to the same value;
        /// both recursive checks then fail because the two are equal.
        /// </summary>
        public int NightBrightness
        {
            get { return night_brightness.value; }
            set
            {
                SetShouldUpdateTrue(night_brightness, value);
                if (day_brightness.value < value)
                {
                    DayBrightness = value;
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("NightBrightness"));
            }
        }

        /// <summary>
        /// Properties like this one have no pairing rule: they store through SetShouldUpdateTrue
        /// and raise PropertyChanged. Day and night contrast are set independently, so night
        /// contrast may end up above day contrast.
        /// </summary>
        public int DayContrast
        {
            get { return day_contrast.value; }
            set
            {
                SetShouldUpdateTrue(day_contrast, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DayContrast"));
            }
        }

        public int NightContrast
        {
            get { return night_contrast.value; }
            set
            {
                SetShouldUpdateTrue(night_contrast, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("NightContrast"));
            }
        }

        /// <summary>
        /// TimeSpan values compare with !=, so assigning a duration of the same length again is not
        /// flagged.
        /// </summary>
        public TimeSpan TransDura
        {
            get { return trans_dura.value; }
            set
            {
                SetShouldUpdateTrue(trans_dura, value);

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TransDura"));
            }
        }

        public int TransOffset
        {
            get { return trans_offset.value; }
            set
            {
                SetShouldUpdateTrue(trans_offset, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TransOffset"));
            }
        }

        public bool IsManualMode
        {
            get { return is_manual_mode.value; }
            set
            {
                SetShouldUpdateTrue(is_manual_mode, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsManualMode"));
            }
        }

        /// <summary>
        /// Sunrise and sunset are stored independently, with no ordering check between them, unlike
        /// the time limit pair.
        /// </summary>
        public TimePoint SunriseTime
        {
            get { return sunrise_time.value; }
            set
            {
                SetShouldUpdateTrue(sunrise_time, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SunriseTime"));
            }
        }

        public TimePoint SunsetTime
        {
            get { return sunset_time.value; }
            set
            {
                SetShouldUpdateTrue(sunset_time, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SunsetTime"));
            }
        }

        /// <summary>
        /// Compared with Location.IsEqual, so assigning a location that IsEqual reports as equal
        /// neither flags nor saves.
        /// </summary>
        public Location CurLocation
        {
            get { return cur_location.value; }
            set
            {
                SetShouldUpdateTrue(cur_location, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CurLocation"));
            }
        }

        public bool IsEnableForbiddenAtFullScreen
        {
            get { return is_enable_forbidden_at_fullscreen.value; }
            set
            {
                SetShouldUpdateTrue(is_enable_forbidden_at_fullscreen, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEnableForbiddenAtFullScreen"));
            }
        }

        public bool IsEnableForbiddenAtColorSoftware
        {
            get { return is_enable_forbidden_at_color_software.value; }
            set
            {
                SetShouldUpdateTrue(is_enable_forbidden_at_color_software, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEnableForbiddenAtColorSoftware"));
            }
        }

        public bool IsEnableTimeLimit
        {
            get { return is_enable_time_limit.value; }
            set
            {
                SetShouldUpdateTrue(is_enable_time_limit, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEnableTimeLimit"));
            }
        }

        /// <summary>
        /// The setter is the same as the others; whether this flag lives in the store or comes from
        /// IepFunction is decided in ReadDynamicInfo, WriteDynamicInfo and ResetToDefault.
        /// </summary>
        public bool IsEnableAmbientLightDetect
        {
            get { return is_enable_ambient_light_detect.value; }
            set
            {
                SetShouldUpdateTrue(is_enable_ambient_light_detect, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEnableAmbientLightDetect"));
            }
        }

        public bool IsEnableUsageRecord
        {
            get { return is_enable_usage_record.value; }
            set
            {
                SetShouldUpdateTrue(is_enable_usage_record, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEnableUsageRecord"));
            }
        }

        public bool IsEnableDistanceWarn
        {
            get { return is_enable_distance_warn.value; }
            set
            {
                SetShouldUpdateTrue(is_enable_distance_warn, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEnableDistanceWarn"));
            }
        }

        public bool IsEnableDarkWarn
        {
            get { return is_enable_dark_warn.value; }
            set
            {
                SetShouldUpdateTrue(is_enable_dark_warn, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEnableDarkWarn"));
            }
        }

        /// <summary>
        /// Keeps the limit range ordered: a minimum later than the current maximum, as judged by
        /// IsLessThan, pushes the maximum to the same time point.
        /// </summary>
        public TimePoint TimeLimitMin
        {
            get { return time_limit_min.value; }
            set
            {
                SetShouldUpdateTrue(time_limit_min, value);

                if (time_limit_max.value.IsLessThan(value))
                {
                    // Goes through the TimeLimitMax property, so in the Setting state the moved
                    // maximum is flagged and saved too, and raises its own PropertyChanged.
                    TimeLimitMax = value;
                }

                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TimeLimitMin"));
            }
        }

        public TimePoint TimeLimitMax
        {
            get { return time_limit_max.value; }
            set
            {
                SetShouldUpdateTrue(time_limit_max, value);
                // A maximum earlier than the current minimum pulls the minimum back to the new
                // maximum through the TimeLimitMin setter.
                if (value.IsLessThan(time_limit_min.value))
                {
                    TimeLimitMin = value;
                }
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("TimeLimitMax"));
            }
        }

        public bool IsEnableEyeUsageTimeWarn
        {
            get { return is_enable_eye_usage_time_warn.value; }
            set
            {
                SetShouldUpdateTrue(is_enable_eye_usage_time_warn, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("IsEnableEyeUsageTimeWarn"));
            }
        }

        public TimeSpan BusyInterval
        {
            get { return busy_interval.value; }
            set
            {
                SetShouldUpdateTrue(busy_interval, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("BusyInterval"));
            }
        }

        public int DistanceThreshold
        {
            get { return distance_threshold.value; }
            set
            {
                SetShouldUpdateTrue(distance_threshold, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("DistanceThreshold"));
            }
        }

        /// <summary>
        /// The getter unwraps with GetString; the setter wraps the string in a new StringValue, so
        /// the change check uses StringValue.IsEqual rather than string equality.
        /// </summary>
        public string ActiveScene
        {
            get {  return active_scene.value.GetString(); }
            set
            {
                SetShouldUpdateTrue(active_scene, new StringValue(value));
                if(PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("ActiveScene"));
            }
        }

        /// <summary>
        /// Stored as a plain int, separate from ActiveScene; setting one does not change the other.
        /// </summary>
        public int SceneType
        {
            get { return scene_type.value; }
            set
            {
                SetShouldUpdateTrue(scene_type, value);
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("SceneType"));
            }
        }

        public string LeftEyeCheckResult
        {
            get { return left_eye_check_result.value.GetString(); }
            set
            {
                SetShouldUpdateTrue(left_eye_check_result, new StringValue(value));
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("LeftEyeCheckResult"));
            }
        }

        public string RightEyeCheckResult
        {
            get { return right_eye_check_result.value.GetString(); }
            set
            {
                SetShouldUpdateTrue(right_eye_check_result, new StringValue(value));
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("RightEyeCheckResult"));
            }
        }

        /// <summary>
        /// Like the other string properties, it is not assigned by ResetToDefault, so a reset
        /// leaves the theme as it is.
        /// </summary>
        public string CurrentTheme
        {
            get { return current_theme.value.GetString(); }
            set
            {
                SetShouldUpdateTrue(current_theme, new StringValue(value));
                if (PropertyChanged != null)
                    PropertyChanged(this, new PropertyChangedEventArgs("CurrentTheme"));
            }
        }

        #endregion

        /// <summary>
        /// The store every value is read from and written to, except the ambient light flag while
        /// system adaptive brightness is in use.
        /// </summary>
        IepInterOpSetting iep_setting;
        /// <summary>
        /// Decides whether setter calls count as edits: only Setting flags them. ReadDynamicInfo
        /// and ResetToDefault switch it, and both leave it at Setting.
        /// </summary>
        DynamicContextState state;

        /// <summary>
        /// Order matters: the first read runs with state Initializing, so loaded values raise
        /// events but are not flagged, and no save is started before the save timer is wired. The
        /// new timer starts idle; Start is left to SetIsChangedTrue.
        /// </summary>
        public DynamicContext(IepInterOpSetting iep_setting)
        {
            this.iep_setting = iep_setting;

            ReadDynamicInfo(DynamicContextState.Initializing);

            save_setting_timer.Interval = TimeSpan.FromMilliseconds(100);
            save_setting_timer.Tick += save_setting_work;
            save_setting_timer.Stop();

            // if ambient light sensor is not available,disable ambient light detect 
            if (!IepFunction.IsAmbientLightSensorAvailable())
            {
                // This runs after the initial read, when state is already Setting, and after the
                // save timer is set up. Forcing the flag off therefore marks it changed and saves it.
                IsEnableAmbientLightDetect = false;
            }

            // The periodic reload is started last, so its first tick comes one interval after
            // construction.
            read_setting_timer.Interval = TimeSpan.FromSeconds(60);
            read_setting_timer.Tick += read_setting_work;
            read_setting_timer.Start();
        }

        ~DynamicContext()
        {
            save_setting_timer.Stop();
            read_setting_timer.Stop();
        }

        /// <summary>
        /// Runs on the dispatcher thread every 100 ms while edits are pending. The timer is stopped
        /// only when WriteDynamicInfo returns true, so a failing write is retried on each tick
        /// until it succeeds.
        /// </summary>
        private void save_setting_work(object sender, EventArgs e)
        {
            if(WriteDynamicInfo())
            {
                save_setting_timer.Stop();
            }
        }

        /// <summary>
        /// Reloads every field without a pending edit; fields with is_changed set keep their local
        /// value, so an unsaved edit is not overwritten by the stored one.
        /// </summary>
        private void read_setting_work(object sender, EventArgs e)
        {
            ReadDynamicInfo(DynamicContextState.Reading);
        }

        /// <summary>
        /// Loads values through the public setters, so pairing rules, tooltips and PropertyChanged
        /// run just as for an edit, but with this.state set to the passed state so nothing is
        /// flagged. The parameter has the same name as the field, hence this.state.
        /// </summary>
        public void ReadDynamicInfo(DynamicContextState state)
        {
            this.state = state;

            if (!day_color_temp.is_changed)
            {
                // Each load is guarded by its own field's flag, so one pending edit doesn't block
                // reloading the others. Day is loaded before night, so a clamp caused by the day
                // value is replaced by the stored night value when that one is loaded.
                DayColorTemp = iep_setting.GetDayTimeColorTemperature();
            }
            if (!night_color_temp.is_changed)
            {
                NightColorTemp = iep_setting.GetNightTimeColorTemperature();
            }
            if (!day_brightness.is_changed)
            {
                DayBrightness = iep_setting.GetDayTimeBrightness();
            }
            if (!night_brightness.is_changed)
            {
                NightBrightness = iep_setting.GetNightTimeBrightness();
            }
            if (!day_contrast.is_changed)
            {
                DayContrast = iep_setting.GetDayTimeContrast();
            }
            if (!night_contrast.is_changed)
            {
                NightContrast = iep_setting.GetNightTimeContrast();
            }
            if (!trans_dura.is_changed)
            {
                TransDura = iep_setting.GetTransitionDuration();
            }
            if (!trans_offset.is_changed)
            {
                TransOffset = iep_setting.GetTransitionOffset();
            }
            if (!is_manual_mode.is_changed)
            {
                IsManualMode = iep_setting.GetIsManualMode();
            }
            if (!sunrise_time.is_changed)
            {
                SunriseTime = iep_setting.GetSunriseTime();
            }
            if (!sunset_time.is_changed)
            {
                SunsetTime = iep_setting.GetSunsetTime();
            }
            if (!cur_location.is_changed)
            {
                CurLocation = iep_setting.GetLocation();
            }
            if (!is_enable_forbidden_at_fullscreen.is_changed)
            {
                IsEnableForbiddenAtFullScreen = iep_setting.IsEnableForbiddenAtFullScreen();
            }
            if (!is_enable_forbidden_at_color_software.is_changed)
            {
                IsEnableForbiddenAtColorSoftware = iep_setting.IsEnableForbiddenAtColorSoftware();
            }
            if (!is_enable_time_limit.is_changed)
            {
                IsEnableTimeLimit = iep_setting.IsEnableTimeLimit();
            }
            // using system brightness control, the value need to change by both 2
            if (IepFunction.IsSystemAdaptBrightUsed())
            {
                // When IsSystemAdaptBrightUsed is true the flag is read from IepFunction,
                // otherwise from the store; WriteDynamicInfo picks the target with the same test
                // at write time.
                if (!is_enable_ambient_light_detect.is_changed)
                {
                    IsEnableAmbientLightDetect = IepFunction.IsEnableAmbientLightDetect();
                }
            }
            else
            {
                if (!is_enable_ambient_light_detect.is_changed)
                {
                    IsEnableAmbientLightDetect = iep_setting.IsEnableAmbientLightDetect();
                }
            }
            if (!is_enable_usage_record.is_changed)
            {
                IsEnableUsageRecord = iep_setting.IsEnableUsageRecord();
            }
            if (!is_enable_distance_warn.is_changed)
            {
                IsEnableDistanceWarn = iep_setting.IsEnableDistanceWarn();
            }
            if (!is_enable_dark_warn.is_changed)
            {
                IsEnableDarkWarn = iep_setting.IsEnableDarkWarn();
            }
            // Min is loaded before max, so a stored minimum later than the current maximum first
            // pushes the maximum up, and the stored maximum then replaces it if that field has no
            // pending edit.
            if (!time_limit_min.is_changed)
            {
                TimeLimitMin = iep_setting.GetTimeLimitMin();
            }
            if (!time_limit_max.is_changed)
            {
                TimeLimitMax = iep_setting.GetTimeLimitMax();
            }
            if (!is_enable_eye_usage_time_warn.is_changed)
            {
                IsEnableEyeUsageTimeWarn = iep_setting.IsEnableEyeUsageTimeWarn();
            }
            if (!busy_interval.is_changed)
            {
                BusyInterval = iep_setting.GetBusyInterval();
            }
            if (!distance_threshold.is_changed)
            {
                DistanceThreshold = iep_setting.GetDistanceThreshold();
            }
            if (!active_scene.is_changed)
            {
                ActiveScene = iep_setting.GetActiveScene();
            }
            if (!scene_type.is_changed)
            {
                SceneType = iep_setting.GetSceneType();
            }
            if (!left_eye_check_result.is_changed)
            {
                LeftEyeCheckResult = iep_setting.GetLeftEyeCheckResult();
            }
            if (!right_eye_check_result.is_changed)
            {
                RightEyeCheckResult = iep_setting.GetRightEyeCheckResult();
            }
            if (!current_theme.is_changed)
            {
                CurrentTheme = iep_setting.GetCurrentTheme();
            }


            // Whatever state was passed, loading ends in Setting, so later setter calls count as
            // edits.
            this.state = DynamicContextState.Setting;
        }

        /// <summary>
        /// Each changed field is written on its own. On failure the warning is logged and
        /// is_changed stays set, so the next save tick tries that field again. On success the flag
        /// is cleared. The return value is true only when every field attempted was written, and
        /// when nothing was pending.
        /// </summary>
        public bool WriteDynamicInfo()
        {
            // Holds only the result of the most recent write; the return value is computed from
            // the flags instead.
            bool succeeded = true;
            // Counts successful writes in this pass; the update message at the end depends on it.
            int updated = 0;
            // Each block follows the same pattern: write the current property value, then either
            // log a warning and leave the flag set, or clear the flag and count the write.
            if (day_color_temp.is_changed)
            {
                succeeded = iep_setting.SetDayTimeColorTemperature(DayColorTemp);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetDayTimeColorTemperature");
                }
                else
                {
                    day_color_temp.is_changed = false;
                    ++updated;
                }
            }
            if (night_color_temp.is_changed)
            {
                succeeded = iep_setting.SetNightTimeColorTemperature(NightColorTemp);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetNightTimeColorTemperature");
                }
                else
                {
                    night_color_temp.is_changed = false;
                    ++updated;
                }
            }
            if (day_brightness.is_changed)
            {
                succeeded = iep_setting.SetDayTimeBrightness(DayBrightness);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetDayTimeBrightness");
                }
                else
                {
                    day_brightness.is_changed = false;
                    ++updated;
                }
            }
            if (night_brightness.is_changed)
            {
                succeeded = iep_setting.SetNightTimeBrightness(NightBrightness);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetNightTimeBrightness");
                }
                else
                {
                    night_brightness.is_changed = false;
                    ++updated;
                }
            }
            if (day_contrast.is_changed)
            {
                succeeded = iep_setting.SetDayTimeContrast(DayContrast);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetDayTimeContrast");
                }
                else
                {
                    day_contrast.is_changed = false;
                    ++updated;
                }
            }
            if (night_contrast.is_changed)
            {
                succeeded = iep_setting.SetNightTimeContrast(NightContrast);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetNightTimeContrast");
                }
                else
                {
                    night_contrast.is_changed = false;
                    ++updated;
                }
            }
            if (trans_dura.is_changed)
            {
                succeeded = iep_setting.SetTransitionDuration(TransDura);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetTransitionDuration");
                }
                else
                {
                    trans_dura.is_changed = false;
                    ++updated;
                }
            }
            if (trans_offset.is_changed)
            {
                succeeded = iep_setting.SetTransitionOffset(TransOffset);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetTransitionOffset");
                }
                else
                {
                    trans_offset.is_changed = false;
                    ++updated;
                }
            }
            if (is_manual_mode.is_changed)
            {
                succeeded = iep_setting.SetIsManualMode(IsManualMode);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetIsManualMode");
                }
                else
                {
                    is_manual_mode.is_changed = false;
                    ++updated;
                }
            }
            if (sunrise_time.is_changed)
            {
                succeeded = iep_setting.SetSunriseTime(SunriseTime);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetSunriseTime");
                }
                else
                {
                    sunrise_time.is_changed = false;
                    ++updated;
                }
            }
            if (sunset_time.is_changed)
            {
                succeeded = iep_setting.SetSunsetTime(SunsetTime);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetSunsetTime");
                }
                else
                {
                    sunset_time.is_changed = false;
                    ++updated;
                }
            }
            if (cur_location.is_changed)
            {
                succeeded = iep_setting.SetLocation(CurLocation);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetLocation");
                }
                else
                {
                    cur_location.is_changed = false;
                    ++updated;
                }
            }
            if (is_enable_forbidden_at_fullscreen.is_changed)
            {
                succeeded = iep_setting.SetEnableForbiddenAtFullScreen(IsEnableForbiddenAtFullScreen);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetEnableForbiddenAtFullScreen");
                }
                else
                {
                    is_enable_forbidden_at_fullscreen.is_changed = false;
                    ++updated;
                }
            }
            if (is_enable_forbidden_at_color_software.is_changed)
            {
                succeeded = iep_setting.SetEnableForbiddenAtColorSoftware(IsEnableForbiddenAtColorSoftware);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetEnableForbiddenAtColorSoftware");
                }
                else
                {
                    is_enable_forbidden_at_color_software.is_changed = false;
                    ++updated;
                }
            }
            if (is_enable_time_limit.is_changed)
            {
                succeeded = iep_setting.SetEnableTimeLimit(IsEnableTimeLimit);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetEnableTimeLimit");
                }
                else
                {
                    is_enable_time_limit.is_changed = false;
                    ++updated;
                }
            }
            if (is_enable_ambient_light_detect.is_changed)
            {
                // The same IsSystemAdaptBrightUsed test as in ReadDynamicInfo chooses the target,
                // so the flag is written where it was read from as long as the test gives the same
                // answer at both times.
                if (IepFunction.IsSystemAdaptBrightUsed())
                {
                    succeeded = IepFunction.SetEnableAmbientLightDetect(IsEnableAmbientLightDetect);
                }
                else
                {
                    succeeded = iep_setting.SetEnableAmbientLightDetect(IsEnableAmbientLightDetect);
                }
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetEnableAmbientLightDetect");
                }
                else
                {
                    is_enable_ambient_light_detect.is_changed = false;
                    ++updated;
                }
            }
            if (is_enable_usage_record.is_changed)
            {
                succeeded = iep_setting.SetEnableUsageRecord(IsEnableUsageRecord);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetEnableUsageRecord");
                }
                else
                {
                    is_enable_usage_record.is_changed = false;
                    ++updated;
                }
            }
            if (is_enable_distance_warn.is_changed)
            {
                succeeded = iep_setting.SetEnableDistanceWarn(IsEnableDistanceWarn);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetEnableDistanceWarn");
                }
                else
                {
                    is_enable_distance_warn.is_changed = false;
                    ++updated;
                }
            }
            if (is_enable_dark_warn.is_changed)
            {
                succeeded = iep_setting.SetEnableDarkWarn(IsEnableDarkWarn);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetEnableDarkWarn");
                }
                else
                {
                    is_enable_dark_warn.is_changed = false;
                    ++updated;
                }
            }
            if (time_limit_min.is_changed)
            {
                succeeded = iep_setting.SetTimeLimitMin(TimeLimitMin);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetTimeLimitMin");
                }
                else
                {
                    time_limit_min.is_changed = false;
                    ++updated;
                }
            }
            if (time_limit_max.is_changed)
            {
                succeeded = iep_setting.SetTimeLimitMax(TimeLimitMax);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetTimeLimitMax");
                }
                else
                {
                    time_limit_max.is_changed = false;
                    ++updated;
                }
            }
            if (is_enable_eye_usage_time_warn.is_changed)
            {
                succeeded = iep_setting.SetEnableEyeUsageTimeWarn(IsEnableEyeUsageTimeWarn);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetEnableEyeUsageTimeWarn");
                }
                else
                {
                    is_enable_eye_usage_time_warn.is_changed = false;
                    ++updated;
                }
            }
            if (busy_interval.is_changed)
            {
                succeeded = iep_setting.SetBusyInterval(BusyInterval);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetBusyInterval");
                }
                else
                {
                    busy_interval.is_changed = false;
                    ++updated;
                }
            }
            if (distance_threshold.is_changed)
            {
                succeeded = iep_setting.SetDistanceThreshold(DistanceThreshold);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetDistanceThreshold");
                }
                else
                {
                    distance_threshold.is_changed = false;
                    ++updated;
                }
            }
            if (active_scene.is_changed)
            {
                succeeded = iep_setting.SetActiveScene(ActiveScene);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetActiveScene");
                }
                else
                {
                    active_scene.is_changed = false;
                    ++updated;
                }
            }
            if (scene_type.is_changed)
            {
                succeeded = iep_setting.SetSceneType(SceneType);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetSceneType");
                }
                else
                {
                    scene_type.is_changed = false;
                    ++updated;
                }
            }
            if (left_eye_check_result.is_changed)
            {
                succeeded = iep_setting.SetLeftEyeCheckResult(LeftEyeCheckResult);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetLeftEyeCheckResult");
                }
                else
                {
                    left_eye_check_result.is_changed = false;
                    ++updated;
                }
            }
            if (right_eye_check_result.is_changed)
            {
                succeeded = iep_setting.SetRightEyeCheckResult(RightEyeCheckResult);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetRightEyeCheckResult");
                }
                else
                {
                    right_eye_check_result.is_changed = false;
                    ++updated;
                }
            }
            if (current_theme.is_changed)
            {
                succeeded = iep_setting.SetCurrentTheme(CurrentTheme);
                if (!succeeded)
                {
                    Log.LogWarn("Failed to SetCurrentTheme");
                }
                else
                {
                    current_theme.is_changed = false;
                    ++updated;
                }
            }
            // Sends SendSettingUpdateMessage once per pass when at least one write succeeded, even
            // if others failed. Example: three fields pending, one fails: updated is 2, the
            // message is sent, the call returns false and the timer retries the failed field on
            // its next tick.
            if(updated > 0)
            {
                IepFunction.SendSettingUpdateMessage();
            }
            // A field that failed keeps its flag, so the call succeeds only when none is left.
            return !(day_color_temp.is_changed || night_color_temp.is_changed || day_brightness.is_changed
                || night_brightness.is_changed || day_contrast.is_changed || night_contrast.is_changed
                || trans_dura.is_changed || trans_offset.is_changed || is_manual_mode.is_changed
                || sunrise_time.is_changed || sunset_time.is_changed || cur_location.is_changed
                || is_enable_forbidden_at_fullscreen.is_changed || is_enable_forbidden_at_color_software.is_changed
                || is_enable_time_limit.is_changed || is_enable_ambient_light_detect.is_changed
                || is_enable_usage_record.is_changed || is_enable_eye_usage_time_warn.is_changed
                || is_enable_distance_warn.is_changed || is_enable_dark_warn.is_changed
                || time_limit_min.is_changed || time_limit_max.is_changed || busy_interval.is_changed
                || distance_threshold.is_changed || active_scene.is_changed || scene_type.is_changed
                || left_eye_check_result.is_changed || right_eye_check_result.is_changed
                || current_theme.is_changed);
        }

        /// <summary>
        /// Assigns the store's default for each setting through the public setters with state
        /// Setting, so each value that differs from its default is flagged and the save timer
        /// starts, while values already at their default stay unflagged. ActiveScene, SceneType,
        /// both eye check results and CurrentTheme are not assigned and keep their current values.
        /// </summary>
        public void ResetToDefault()
        {
            state = DynamicContextState.Setting;

            // load default
            DayColorTemp = iep_setting.GetDefaultDayTimeColorTemperature();
            // Day is assigned before night: if the default day temperature is below the current
            // night one, night is first clamped to the day default and then set to its own
            // default, and both changes are flagged. Brightness follows the same order.
            NightColorTemp = iep_setting.GetDefaultNightTimeColorTemperature();
            DayBrightness = iep_setting.GetDefaultDayTimeBrightness();
            NightBrightness = iep_setting.GetDefaultNightTimeBrightness();
            DayContrast = iep_setting.GetDefaultDayTimeContrast();
            NightContrast = iep_setting.GetDefaultNightTimeContrast();
            TransDura = iep_setting.GetDefaultTransitionDuration();
            TransOffset = iep_setting.GetDefaultTransitionOffset();
            IsManualMode = iep_setting.GetDefaultIsManualMode();
            SunriseTime = iep_setting.GetDefaultSunriseTime();
            SunsetTime = iep_setting.GetDefaultSunsetTime();
            CurLocation = iep_setting.GetDefaultLocation();
            IsEnableForbiddenAtFullScreen = iep_setting.GetDefaultEnableForbiddenAtFullScreen();
            IsEnableForbiddenAtColorSoftware = iep_setting.GetDefaultEnableForbiddenAtColorSoftware();
            IsEnableTimeLimit = iep_setting.GetDefaultEnableTimeLimit();
            // Chooses the default's source with the same IsSystemAdaptBrightUsed test used when
            // reading and writing this flag.
            if (IepFunction.IsSystemAdaptBrightUsed())
            {
                IsEnableAmbientLightDetect = IepFunction.GetDefaultEnableAmbientLightDetect();
            }
            else
            {
                IsEnableAmbientLightDetect = iep_setting.GetDefaultEnableAmbientLightDetect();
            }
            IsEnableUsageRecord = iep_setting.GetDefaultEnableUsageRecord();
            IsEnableDistanceWarn = iep_setting.GetDefaultEnableDistanceWarn();
            IsEnableDarkWarn = iep_setting.GetDefaultEnableDarkWarn();
            // Min before max: a default minimum later than the current maximum first pushes the
            // maximum up, and the default maximum then replaces it.
            TimeLimitMin = iep_setting.GetDefaultTimeLimitMin();
            TimeLimitMax = iep_setting.GetDefaultTimeLimitMax();
            IsEnableEyeUsageTimeWarn = iep_setting.GetDefaultEnableEyeUsageTimeWarn();
            BusyInterval = iep_setting.GetDefaultBusyInterval();
            DistanceThreshold = iep_setting.GetDefaultDistanceThreshold();

            state = DynamicContextState.Setting;
        }
    }
}
