/*
 * Settings page that shares the main window's DataContext and edits the location in its
 * dyn_context, either detected by GeoLocation or typed and confirmed by hand. RestoreButton_Click
 * turns eye protection off and, when the kbmon process is not running, resets the screen settings
 * itself on a background thread. ResetButton_Click hands its work to dyn_context.ResetToDefault.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using iep_app.Windows;
using iep_app.Utils;
using iep_interop_main;

namespace iep_app.Pages
{
    public partial class SettingPage : Page
    {
        /// <summary>
        /// These failure messages are looked up once, when the page is constructed; a missing
        /// resource leaves the field null.
        /// </summary>
        string location_fail_more_text = (string)Application.Current.TryFindResource("SettingPage_LocaFailMore");
        string location_fail_text = (string)Application.Current.TryFindResource("SettingPage_LocaFail");

        public SettingPage()
        {
            InitializeComponent();
            DataContext = Application.Current.MainWindow.DataContext;
        }


        /// <summary>
        /// Shows the progress bar while GetLocationWithILocation runs. A result carrying a location
        /// is stored in CurLocation. Otherwise, Item2 being true selects the longer failure text,
        /// and a null result or a false Item2 selects the plain one. The bar is hidden on every
        /// path.
        /// </summary>
        async void location_btn_Click(object sender, RoutedEventArgs e)
        {
            var mwindow = Application.Current?.MainWindow as MainWindow;
            if (mwindow == null)
            {
                return;
            }

            var dyn_cont = mwindow.dyn_context;
            info_tb.ClearValue(TextBlock.TextProperty);
            location_pgb.Visibility = System.Windows.Visibility.Visible;

            var glocation = new GeoLocation();
            var result = await glocation.GetLocationWithILocation();
            if (result != null && result.Item1 != null)
            {
                dyn_cont.CurLocation = result.Item1;
                info_tb.ClearValue(TextBlock.TextProperty);
                location_pgb.Visibility = System.Windows.Visibility.Hidden;                
            }
            else if (result != null && result.Item2 == true)
            {
                location_pgb.Visibility = System.Windows.Visibility.Hidden;
                info_tb.Text = location_fail_more_text;                
            }
            else
            {
                location_pgb.Visibility = System.Windows.Visibility.Hidden;
                info_tb.Text = location_fail_text;
            }         
        }

        void confirm_btn_Click(object sender, RoutedEventArgs e)
        {
            var mwindow = Application.Current.MainWindow as MainWindow;
            var dyn_cont = mwindow.dyn_context;
            // A parsed location is accepted only within latitude -90..90 and longitude -180..180,
            // bounds included. A latitude of 95 is rejected, leaving CurLocation and the confirm
            // button unchanged.
            var location = GeoLocation.TryParse(location_tb.Text);
            if (location != null && location.latitude <= 90.0f && location.latitude >= -90f && location.longitude <= 180f && location.longitude >= -180)
            {
                dyn_cont.CurLocation = location;
                // Disabled after a successful confirm; location_tb_TextChanged enables it again.
                confirm_btn.IsEnabled = false;
                info_tb.ClearValue(TextBlock.TextProperty);
            }
        }

        /// <summary>
        /// Enables confirm when the text is non-empty and either no location is stored or the text
        /// differs from the stored location's ToString form. It never disables the button, and
        /// empty text leaves the button as it is.
        /// </summary>
        void location_tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            var mwindow = Application.Current.MainWindow as MainWindow;
            var dyn_cont = mwindow.dyn_context;
            var loc = dyn_cont.CurLocation;
            var tb = sender as TextBox;
            string text = tb.Text;
            if (text.Length == 0)
            {
                return;
            }

            if (loc == null)
            {
                confirm_btn.IsEnabled = true;
            }
            else
            {
                if (loc.ToString() != text)
                {
                    confirm_btn.IsEnabled = true;
                }
            }            
        }

        /// <summary>
        /// When the kbmon process is running and eye protection is on, the user must confirm in a
        /// MessageWindow, and a false result aborts. A thread is then prepared, but not started, to
        /// send the turn-off control message.
        /// </summary>
        void RestoreButton_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mwindow = Application.Current.MainWindow as MainWindow;
            if (mwindow == null)
            {
                return;
            }
            App app = Application.Current as App;
            if (app == null)
            {
                return;
            }

            var iep_function = app.iep_function;
            var iep_setting = mwindow.iep_setting;

            Thread send_control_message_thread = null;
            if (IepFunction.IsIepKbmonRunning())
            {
                if (iep_setting.IsEnableEyeProtect()) 
                {
                    MessageWindow msg = new MessageWindow();
                    msg.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    msg.Owner = mwindow;
                    bool? ret = msg.ShowDialog();
                    if (ret == false)
                    {
                        return;
                    }
                    send_control_message_thread = new Thread(() => 
                    {                        
                        if (IepFunction.SendControlEyeProtectMessage(false) == false)
                        {
                            Log.LogWarn("Failed to SendControlEyeProtectMessage");
                        }
                    });                    
                }                                
            }            

            // The reset steps run in this order: start the prepared thread and join it, save eye
            // protection as disabled, and reset the screen here only when kbmon is not running.
            // Each failure is logged and the remaining steps still run.
            Action reset_action = () =>
            {
                if (send_control_message_thread != null)
                {
                    send_control_message_thread.Start();
                    send_control_message_thread.Join();
                }

                if (!iep_setting.SetEnableEyeProtect(false))
                {
                    Log.LogWarn("Failed to SetEnableEyeProtect");
                }

                if (IepFunction.IsIepKbmonRunning() == false)
                {   
                    // Waits up to 2000 ms for the update mutex and resets nothing on timeout. The
                    // four resets run only if CheckDefaultScreenSettingRecord succeeds, and the
                    // mutex is released afterwards in either case.
                    if (iep_function.AcquireUpdateScreenMutex(2000))
                    {
                        if (iep_function.CheckDefaultScreenSettingRecord())
                        {
                            if (!iep_function.ResetColorTemperature())
                            {
                                Log.LogWarn("Failed to reset color temperature");
                            }    

                            if (!iep_function.ResetContrastRatio())
                            {
                                Log.LogWarn("Failed to reset contrast ratio");
                            }
                            if (!iep_function.ResetScreen())
                            {
                                Log.LogWarn("Failed to reset gamma ramp");
                            }

                            if (!iep_function.ResetBrightness())
                            {
                                Log.LogWarn("Failed to reset brightness");
                            }
                        }
                        else
                        {
                            Log.LogWarn("Failed to CheckDefaultScreenSettingRecord");
                        }

                        iep_function.ReleaseUpdateScreenMutex();
                    }
                    else
                    {
                        Log.LogWarn("Failed to AcquireUpdateScreenMutex");
                    }
                }
            };


            MainPage main_page = (Application.Current.MainWindow as MainWindow)?.main_page as MainPage;
            // The reset runs on its own thread. With a main page, that thread invokes onto the UI
            // dispatcher and hands reset_action to WaitForPreviewCanceled; without one,
            // reset_action runs directly on the new thread.
            Thread reset_thread = new Thread(() =>
            {
                if (main_page != null)
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        main_page.WaitForPreviewCanceled(reset_action);
                    });
                }
                else
                {
                    reset_action();
                }                
            });
            reset_thread.Start();
        }

        /// <summary>
        /// Delegates the whole reset to dyn_context.ResetToDefault.
        /// </summary>
        void ResetButton_Click(object sender, RoutedEventArgs e)
        {
            var mwindow = Application.Current.MainWindow as MainWindow;
            var dyn_cont = mwindow.dyn_context;
            dyn_cont.ResetToDefault();
        }
    }
}
