/*
 * Drives a live preview of screen brightness, colour temperature and contrast, and undoes it
 * afterwards. Start arms a 200 ms init timer. Its tick starts a thread that takes the
 * update-screen mutex through MutexThread and saves the current screen settings, and it keeps
 * polling until that thread succeeds, then hands over to the preview timer. Each preview tick that
 * finds all three properties set starts a background thread. That thread applies the brightness,
 * steps colour temperature and contrast through GradientCenterValue, and applies the start colour
 * filter once. Stop cancels both loops, joins the threads, restores or resets the screen, sets the
 * final colour filter with retries and releases the mutex. Flags shared between the UI thread and
 * the worker threads are SimpleLockBool.
 */
using iep_interop_main;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace iep_app.Utils
{
    public class ScreenPreview
    {
        /// <summary>
        /// All three values must be non-null for a preview tick to apply anything.
        /// SetScreenProperty overwrites all three together.
        /// </summary>
        private int? color_temperature;
        private int? brightness;
        private int? contrast;
        private readonly object gradient_value_lock = new object();
        public int? ColorTemperature { get => color_temperature; set => color_temperature = value; }
        public int? Brightness { get => brightness; set => brightness = value; }
        public int? Contrast { get => contrast; set => contrast = value; }
        private readonly DispatcherTimer init_screen_preview_timer = new DispatcherTimer();
        /// <summary>
        /// Set and cleared only by the MutexThread callbacks. It makes a repeated lock a no-op and
        /// lets unlock release only a mutex that is actually held.
        /// </summary>
        private SimpleLockBool lock_success = false;
        private SimpleLockBool init_screen_thread_result = false;
        /// <summary>
        /// Set only by Stop and never cleared, so once an instance has been stopped, Start does
        /// nothing on it.
        /// </summary>
        private SimpleLockBool is_canceled = false;
        public IepInterOpSetting iep_setting;
        private IepFunction iep_function;
        private MutexThread iep_function_mutex_thread;
        private GradientCenterValue gradient_value_color_temp;
        private GradientCenterValue gradient_value_contrast;

        private Thread init_screen_thread;
        private DispatcherTimer screen_preview_timer = new DispatcherTimer();
        private Thread set_screen_thread;
        private readonly object color_filter_lock = new object();
        /// <summary>
        /// null means the colour filter is left alone at start. color_filter_start_done turns true
        /// only after the filter call succeeds. Both are read and written under color_filter_lock.
        /// </summary>
        private bool? do_color_filter_at_start = null;
        private bool color_filter_start_done = false;

        public ScreenPreview()
        {
            // Requires the running Application to be App; otherwise app is null and the next line
            // throws.
            App app = Application.Current as App;
            iep_setting = app.iep_setting;
            iep_function = app.iep_function;
            iep_function_mutex_thread = new MutexThread(() =>
            {
                if (lock_success)
                {
                    return true;
                }
                // Passes 2000 to the acquire call. A false result leaves lock_success false, so
                // the next lock attempt tries again.
                if (iep_function.AcquireUpdateScreenMutex(2000))
                {
                    lock_success = true;
                    return true;
                }
                return false;
            }, () =>
            {
                // Releasing only when lock_success is set means unlock is harmless when the mutex
                // was never acquired.
                if (lock_success)
                {
                    lock_success = false;
                    iep_function.ReleaseUpdateScreenMutex();
                }
            });
            lock (gradient_value_lock)
            {
                // Each gradient's current value starts equal to its initial value (6600 and 50),
                // and the later SetTargetValue calls step away from these.
                gradient_value_color_temp = new GradientCenterValue(6600, 100, 50);
                gradient_value_color_temp.SetCurrentValue(6600);
                gradient_value_contrast = new GradientCenterValue(50, 1, 50);
                gradient_value_contrast.SetCurrentValue(50);
            }
            init_screen_preview_timer.Interval = TimeSpan.FromMilliseconds(200);
            init_screen_preview_timer.Tick += Init_screen_preview_timer_Tick;
            screen_preview_timer.Interval = TimeSpan.FromMilliseconds(200);
            screen_preview_timer.Tick += Screen_preview_timer_Tick;
        }

        /// <summary>
        /// The tick stops its own timer first, so polling continues only where it calls Start
        /// again. While the init thread runs, it re-arms. Once the thread has ended successfully,
        /// it starts the preview timer. Once it has ended with failure, control falls through and a
        /// fresh init thread is started, so a failed mutex acquire is retried every 200 ms until it
        /// succeeds or the preview is cancelled.
        /// </summary>
        private async void Init_screen_preview_timer_Tick(object sender, EventArgs e)
        {
            init_screen_preview_timer.Stop();                

            // Wait init_screen_thread to init screen
            if (init_screen_thread != null && init_screen_thread.IsAlive)
            {
                if (!is_canceled)
                {
                    init_screen_preview_timer.Start();
                }
                return;
            }
            if (init_screen_thread != null && ! init_screen_thread.IsAlive)
            {
                // Clear thread
                await Task.Run(() => init_screen_thread.Join());

                if (init_screen_thread_result)
                {
                    if (!is_canceled)
                    {
                        screen_preview_timer.Start();
                    }
                    return;
                }
            }

            // Cancel by user
            if (is_canceled)
            {
                return;
            }

            // Start init screen thread
            init_screen_thread = new Thread(() =>
            {
                bool result = true;
                // This local hides the field of the same name and holds only the return value of
                // lock_mutex.
                bool lock_success = iep_function_mutex_thread.lock_mutex();
                if (!lock_success)
                {
                    result = false;
                }
                else if (!iep_function.CheckDefaultScreenSettingRecord()
                    && !iep_function.InitDefaultScreenSettingRecord())
                {
                    Log.LogError("Failed to init default screen setting record");
                    result = false;
                }
                else if (!iep_function.SaveCurrentBright())
                {
                    Log.LogError("Failed to save current brightness");
                    result = false;
                }
                else if (!iep_function.SaveCurrentColorTemperature())
                {
                    Log.LogError("Failed to save current color temperature");
                    result = false;
                }
                else if (!iep_function.SaveCurrentContrastRatio())
                {
                    Log.LogError("Failed to save current contrast ratio");
                    result = false;
                }
                else if (!iep_function.SaveCurrentGammaRamp())
                {
                    Log.LogError("Failed to save current gamma ramp");
                    result = false;
                }
                // The screen is refreshed only when the mutex was obtained and a later save step
                // failed. A failed lock skips the refresh.
                if (!result & lock_success)
                {
                    // Refresh screen
                    if (Application.Current as App is App app)
                    {
                        app.try_refresh_screen();
                    }
                }
                // Written last, so a tick that sees the thread finished reads the final result.
                init_screen_thread_result = result;
            });
            init_screen_thread.Start();

            init_screen_preview_timer.Start();
        }

        /// <summary>
        /// Mirrors the init tick. No new set thread is started while the previous one is alive, and
        /// each thread works on the property values captured at the moment it starts.
        /// </summary>
        private async void Screen_preview_timer_Tick(object sender, EventArgs e)
        {
            screen_preview_timer.Stop();

            // Wait set_screen_thread to set screen
            if (set_screen_thread != null && set_screen_thread.IsAlive)
            {
                if (!is_canceled)
                {
                    screen_preview_timer.Start();
                }
                return;
            }
            if (set_screen_thread != null && !set_screen_thread.IsAlive)
            {
                // Clear thread
                await Task.Run(() => set_screen_thread.Join());
            }

            // Cancel by user
            if (is_canceled)
            {
                return;
            }

            // Start set screen thread
            if (Brightness is int cur_bright
                && ColorTemperature is int cur_color_temp
                && Contrast is int cur_contrast)
            {
                var set_screen = new Action(() =>
                {
                    iep_function.SetBrightness(cur_bright);
                    // Brightness is applied directly with no gradient, and the new value is then
                    // broadcast.
                    IepFunction.SendSetBrightMessage((uint)cur_bright);
                    int? color_temp = null, contrast = null;
                    lock (gradient_value_lock)
                    {
                        // The enable flag from iep_function goes in with the target value.
                        // GetValue's result is cast to int? and may be null, which the loop treats
                        // as having no further step.
                        gradient_value_color_temp.SetTargetValue((uint)cur_color_temp,
                            iep_function.IsEnableColorTemperature());
                        color_temp = (int?)gradient_value_color_temp.GetValue();
                        gradient_value_contrast.SetTargetValue((uint)cur_contrast,
                            iep_function.IsEnableContrast());
                        contrast = (int?)gradient_value_contrast.GetValue();
                    }
                    bool color_temp_exhausted = false;
                    bool contrast_exhausted = false;
                    // Tries the current colour temperature and contrast pair. On success it
                    // records the pair as current and stops. On failure it asks both gradients for
                    // their next values. A gradient that yields null is marked exhausted and falls
                    // back to its current value. Trace: 6500/50 fails, then both GetValue calls
                    // return null, so both gradients fall back to their current 6600/50. That pair
                    // is tried once more and the loop stops whatever the outcome. The loop also
                    // ends when the preview is cancelled.
                    while (!is_canceled)
                    {
                        if (color_temp is int color_temp_set
                            && contrast is int contrast_set)
                        {
                            bool set_result = true;
                            // Change color temperature and contrast ratio
                            set_result = iep_function
                                .SetColorTemperature(color_temp_set);
                            // Contrast is set only after colour temperature succeeds, and
                            // UpdateScreen runs only after both setters succeed. Any false skips
                            // the remaining calls.
                            if (set_result)
                            {
                                set_result = iep_function
                                    .SetContrastRatio(contrast_set);
                                if (set_result)
                                {
                                    set_result = iep_function.UpdateScreen();
                                }
                            }

                            if (set_result)
                            {
                                lock (gradient_value_lock)
                                {
                                    // Current values advance only after UpdateScreen succeeds, so
                                    // later fallbacks return to the last pair that actually
                                    // reached the screen.
                                    gradient_value_color_temp.SetCurrentValue((uint)color_temp_set);
                                    gradient_value_contrast.SetCurrentValue((uint)contrast_set);
                                }
                                break;
                            }

                            lock (gradient_value_lock)
                            {
                                color_temp = (int?)gradient_value_color_temp.GetValue();
                                contrast = (int?)gradient_value_contrast.GetValue();
                            }

                            // Already retried with the current values
                            if (color_temp_exhausted & contrast_exhausted)
                            {
                                break;
                            }
                        }
                        if (!color_temp.HasValue)
                        {
                            color_temp_exhausted = true;
                            lock (gradient_value_lock)
                            {
                                color_temp = (int?)gradient_value_color_temp.GetCurrentValue();
                            }
                        }
                        if (!contrast.HasValue)
                        {
                            contrast_exhausted = true;
                            lock (gradient_value_lock)
                            {
                                contrast = (int?)gradient_value_contrast.GetCurrentValue();
                            }
                        }
                    }
                    // The start filter is attempted on each set thread until one call returns 0.
                    // After that, color_filter_start_done blocks further attempts.
                    bool? do_color_filter = null;
                    lock (color_filter_lock)
                    {
                        if (!color_filter_start_done)
                        {
                            do_color_filter = do_color_filter_at_start;
                        }
                    }
                    if (do_color_filter.HasValue)
                    {
                        int result = 0;
                        if (do_color_filter.Value)
                        {
                            result = IepFunction.OpenColorFilter();
                        }
                        else
                        {
                            result = IepFunction.CloseColorFilter();
                        }
                        if (result == 0)
                        {
                            lock (color_filter_lock)
                            {
                                color_filter_start_done = true;
                            }
                            var success = IepFunction.SendSetColorFilterMessage(do_color_filter.Value);
                            if (!success)
                            {
                                Log.LogError("Failed to SendSetColorFilterMessage");
                            }
                        }
                    }
                });
                // Unlike the init thread, this one is a background thread.
                set_screen_thread = new Thread(() => set_screen());
                set_screen_thread.IsBackground = true;
                set_screen_thread.Start();
            }

            // Re-armed whether or not a set thread was started.
            screen_preview_timer.Start();
        }

        /// <summary>
        /// Arguments default to null, so passing only some of them clears the rest and pauses
        /// applying until all three are set again.
        /// </summary>
        public void SetScreenProperty(int? color_temperature = null, int? brightness = null, int? contrast = null)
        {
            ColorTemperature = color_temperature;
            Brightness = brightness;
            Contrast = contrast;
        }

        public void SetRefreshInterval(TimeSpan interval)
        {
            // Changes only the preview timer. The init polling stays at 200 ms.
            screen_preview_timer.Interval = interval;
        }

        public void Start(bool? do_color_filter = null)
        {
            lock (color_filter_lock)
            {
                do_color_filter_at_start = do_color_filter;
            }
            if (!is_canceled)
            {
                init_screen_preview_timer.Start();
            }
        }

        /// <summary>
        /// The order matters. Cancel and stop the timers first, then join both threads so none is
        /// still writing, then choose the end filter, restore or reset only if init succeeded, and
        /// release the mutex last.
        /// </summary>
        public async Task Stop(bool? do_color_filter, bool do_restore)
        {
            // Cancel next action
            is_canceled = true;
            init_screen_preview_timer.Stop();
            screen_preview_timer.Stop();

            // Wait init_screen_thread to be done
            if (init_screen_thread != null)
            {
                // Can last as long as the mutex wait plus the saves, which is why it runs through
                // Task.Run and not on the UI thread.
                await Task.Run(() => init_screen_thread.Join());
            }
            // Wait set_screen_work_thread to be done
            if (set_screen_thread != null)
            {
                await Task.Run(() => set_screen_thread.Join());
            }
            bool? is_do_color_filter_at_end = null;
            // When eye protection is enabled and kbmon is running, the caller's choice is used,
            // and null leaves the filter alone. Otherwise a start filter that was actually applied
            // is reversed. For example, opened at start (true) means closed at end (false). A
            // start filter that was never applied leaves this null.
            if (iep_setting.IsEnableEyeProtect()
                && IepFunction.IsIepKbmonRunning())
            {
                lock (color_filter_lock)
                {
                    is_do_color_filter_at_end = do_color_filter;
                }
            }
            else
            {
                lock (color_filter_lock)
                {
                    if (color_filter_start_done
                        && do_color_filter_at_start != null)
                    {
                        is_do_color_filter_at_end = !do_color_filter_at_start;
                    }
                }
            }

            // When the init thread never succeeded, no settings were saved, so nothing is restored
            // or reset and only the mutex release below runs.
            if (init_screen_thread_result)
            {
                await Task.Run(() =>
                {
                    if (iep_setting.IsEnableEyeProtect()
                        && IepFunction.IsIepKbmonRunning())
                    {
                        // Restore screen mode if the eye care mode is on
                        if (do_restore)
                        {
                            if (!iep_function.RestoreBright())
                            {
                                Log.LogError("Failed to restore brightness");
                            }
                            var queue_back = iep_function.GetBrightQueueBack();
                            // uint.MaxValue is treated as the failure value of GetBrightQueueBack.
                            if (queue_back == uint.MaxValue)
                            {
                                Log.LogError("Failed to get newest brightness");
                            }
                            else if (!IepFunction.SendSetBrightMessage(queue_back))
                            {
                                Log.LogError("Failed to SendSetBrightMessage");
                            }

                            if (!iep_function.RestoreColorTemperature())
                            {
                                Log.LogError("Failed to restore color temperature");
                            }
                            if (!iep_function.RestoreContrastRatio())
                            {
                                Log.LogError("Failed to restore contrast ratio");
                            }
                            if (!iep_function.RestoreGammaRamp())
                            {
                                Log.LogError("Failed to restore gamma ramp");
                            }
                        }
                    }
                    else
                    {
                        // No Need to restore it
                        if (!iep_function.ResetColorTemperature())
                        {
                            Log.LogError("Failed to reset color temperature");
                        }
                        if (!iep_function.ResetContrastRatio())
                        {
                            Log.LogError("Failed to reset contrast ratio");
                        }
                        if (!iep_function.ResetScreen())
                        {
                            Log.LogError("Failed to reset gamma ramp");
                        }
                        if (!iep_function.ResetBrightness())
                        {
                            Log.LogError("Failed to reset brightness");
                        }
                    }

                    // If color filter is exist, should operate it at the end.
                    // Refer to: [遇到EnumDisplayDevices和EnumDisplayMonitors都无法找到带色彩滤镜的副屏的情况](https://learn.microsoft.com/zh-cn/answers/questions/1993032/encountering-situations-where-both-enumdisplaydevi)
                    // "5" is usually occur when iep_service do the same action.
                    int try_times = 15;
                    // try_times starts at 15 and each failure spends part of it. Result 5 costs 3
                    // (five tries), result 5010 costs 1 (fifteen tries) and any other non-zero
                    // result costs 5 (three tries), each followed by a 200 ms sleep. With no end
                    // filter chosen, result stays 0 and the loop ends at once.
                    while (try_times > 0)
                    {
                        int result = 0;
                        if (is_do_color_filter_at_end != null)
                        {
                            // Each attempt runs on a new thread that is joined straight away. The
                            // outcome comes back through the captured result variable.
                            Thread exec_open_close_color_filter = new Thread(() =>
                            {
                                if (is_do_color_filter_at_end.Value)
                                {
                                    result = IepFunction.OpenColorFilter();
                                }
                                else
                                {
                                    result = IepFunction.CloseColorFilter();
                                }
                            });
                            exec_open_close_color_filter.Start();
                            exec_open_close_color_filter.Join();
                            if (result != 0)
                            {
                                Log.LogWarn("Failed to Open or Close ColorFilter, error: {0}", result);
                            }
                            else
                            {
                                var success = IepFunction.SendSetColorFilterMessage(is_do_color_filter_at_end.Value);
                                if (!success)
                                {
                                    Log.LogError("Failed to SendSetColorFilterMessage");
                                }
                            }
                        }

                        if (result == 0)
                        {
                            break;
                        }
                        else
                        {
                            if (result == 5)
                            {
                                try_times -= 3; // At most 5 tries
                                Thread.Sleep(200);
                            }
                            else if (result == 5010)
                            {
                                try_times--;
                                Thread.Sleep(200);
                            }
                            else
                            {
                                try_times -= 5;
                                Thread.Sleep(200);
                            }
                        }
                    }

                    // Remove unused brightness
                    iep_function.ClearBrightQueue();
                    // Runs after the filter step regardless of how the retries ended.
                    iep_function.RaiseApplyDefaultEvent();
                });
            }

            // Runs even when init failed. The unlock callback releases only when the mutex is
            // actually held.
            iep_function_mutex_thread.unlock_mutex();
        }


    }
}
