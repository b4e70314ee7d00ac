/*
 * Boots the tray application and drives its pop-up notifications, page switching, shutdown and
 * periodic background work. The constructor runs the native setup first: logging, the hook,
 * IepFunction and IepInterOpSetting, and the two contexts. It then loads the XAML resources, theme
 * dictionaries and a language and help dictionary chosen from the current culture. After that it
 * creates the balloon objects and starts two 60-second timers. Balloon display is gated by a
 * shared static flag, type and timer, so a repeat of the same notification is suppressed until the
 * timer resets the flag. Work that talks to the eye-protect service runs on background threads and
 * marshals back to the dispatcher where UI or settings calls need it.
 */
using iep_app.Controls;
using iep_app.Pages;
using iep_app.Windows;
using iep_interop_main;

using System;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;

using Hardcodet.Wpf.TaskbarNotification.Interop;
using Hardcodet.Wpf.TaskbarNotification;
using System.Security.Principal;
using Microsoft.VisualBasic.ApplicationServices;
using static iep_interop_main.IepFunction;

namespace iep_app
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Native function wrapper used for MAC lookup, screen scoring and monitor refresh;
        /// replaced never, only supplemented by fresh instances during screen checks.
        /// </summary>
        public IepFunction iep_function;
        /// <summary>
        /// Settings wrapper shared by the contexts built in the constructor and queried for
        /// eye-protect state and busy interval when balloons are built.
        /// </summary>
        public IepInterOpSetting iep_setting;
        private TopBalloonWindow top_balloon_window;
        private TaskbarIcon bottom_right_taskbar_icon;
        /// <summary>
        /// Internal so other classes can reach the same balloon instance; every bottom-right
        /// notification reuses and reconfigures this one object.
        /// </summary>
        internal BottomRightBalloon bottom_right_balloon;
        public bool main_window_is_hide = false;
        /// <summary>
        /// Page to show when Activate runs; set by each tray menu click handler just before it
        /// calls Activate.
        /// </summary>
        private Menu menu;
        private DispatcherTimer screen_refresh_timer = new DispatcherTimer();
        /// <summary>
        /// Filled from iep_setting once in the constructor via ReadStaticInfo.
        /// </summary>
        internal StaticContext stc_context = new StaticContext();
        private DispatcherTimer gc_collect_timer = new DispatcherTimer();
        public ThemeManager theme_manager = new ThemeManager();
        /// <summary>
        /// These three statics form the balloon gate: balloon_show says a balloon is considered on
        /// screen, balloon_type which kind, and balloon_timer clears the flag after the shown
        /// balloon's timeout.
        /// </summary>
        private static DispatcherTimer balloon_timer;
        private static BalloonType balloon_type = BalloonType.Running;
        private static bool balloon_show = false;
        public ResourceDictionary help_resource;
        internal DynamicContext dyn_context;

        /// <summary>
        /// Filled from IepFunction.GetMacAddress during construction.
        /// </summary>
        public string mac_address;

        public App()
        {
            // Logging is initialized before any other step so that failures in the later native
            // and XAML setup can be logged.
            Log.LogInitialize(null, null, 1, true, 137);
            IepFunction.InitMadCHook();

            if (mac_address == null)
            {
                mac_address = IepFunction.GetMacAddress();
            }

            // Both wrappers are created and initialized before the contexts below, because
            // DynamicContext and ReadStaticInfo read from iep_setting.
            iep_function = new IepFunction();
            iep_setting = new IepInterOpSetting();

            iep_function.IepFunctionInit();
            iep_setting.IepSettingInit();

            dyn_context = new DynamicContext(iep_setting);
            stc_context.ReadStaticInfo(iep_setting);

            try
            {
                // InitializeComponent loads App.xaml resources; the tray icon looked up later by
                // key only exists after this succeeds.
                InitializeComponent();
            }
            catch (Exception e)
            {
                Log.LogError("exception error: {0:X}, message: {1}, source: {2}, stack: {3}, type: {4}",
                    e.HResult, e.Message, e.Source, e.StackTrace, e.GetType());

                // Walks the whole InnerException chain so XAML load failures, which are often
                // wrapped, are logged down to the root cause before rethrowing.
                Exception ie = e.InnerException;
                while (ie != null)
                {
                    Log.LogError("exception error: {0:X}, message: {1}, source: {2}, stack: {3}, type: {4}",
                    ie.HResult, ie.Message, ie.Source, ie.StackTrace, ie.GetType());
                    ie = ie.InnerException;
                }

                throw e;
            }

            {
                ResourceDictionary theme = new ResourceDictionary();
                theme.Source = new Uri("pack://application:,,,/Themes/DarkTheme.xaml");
                theme_manager.Add("DarkTheme", theme);
            }

            {
                ResourceDictionary theme = new ResourceDictionary();
                theme.Source = new Uri("pack://application:,,,/Themes/LightTheme.xaml");
                theme_manager.Add("LightTheme", theme);
            }

            // theme_manager is itself a ResourceDictionary holding both themes, merged once here
            // so switching theme can happen inside it.
            Resources.MergedDictionaries.Add(theme_manager);

            {
                ResourceDictionary language = new ResourceDictionary();

                help_resource = new ResourceDictionary();
                // Exact culture name match: zh-CN and ru-RU get their own text and help, any other
                // culture (including zh-TW or ru-UA) falls back to English.
                if (Thread.CurrentThread.CurrentCulture.Name == "zh-CN")
                {
                    language.Source = new Uri("pack://application:,,,/Languages/ChineseText.xaml");
                    help_resource.Source = new Uri("pack://application:,,,/Help/HelpCN.xaml");
                }
                else if (Thread.CurrentThread.CurrentCulture.Name == "ru-RU")
                {
                    language.Source = new Uri("pack://application:,,,/Languages/RussiaText.xaml");
                    help_resource.Source = new Uri("pack://application:,,,/Help/HelpRU.xaml");
                }
                else
                {
                    language.Source = new Uri("pack://application:,,,/Languages/EnglishText.xaml");
                    help_resource.Source = new Uri("pack://application:,,,/Help/HelpEN.xaml");
                }

                // All balloon and menu strings fetched later with TryFindResource come from this
                // merged language dictionary.
                Current.Resources.MergedDictionaries.Add(language);
            }

            bottom_right_balloon = new BottomRightBalloon();
            top_balloon_window = new TopBalloonWindow();

            // Resolves the tray icon declared in App.xaml; the show methods repeat this lookup
            // when the field is null.
            bottom_right_taskbar_icon = (TaskbarIcon)TryFindResource("bottom_right_notify_icon");

            balloon_timer = new DispatcherTimer();
            // Each tick of balloon_timer clears the gate flag, so the interval set in
            // CheckBalloonShow decides how long repeats are blocked.
            balloon_timer.Tick += new EventHandler(BalloonShowReset);

            screen_refresh_timer.Interval = TimeSpan.FromSeconds(60);
            screen_refresh_timer.Tick += Screen_refresh_timer_Tick;
            screen_refresh_timer.Start();

            gc_collect_timer.Interval = TimeSpan.FromSeconds(60);
            gc_collect_timer.Tick += Gc_collect_timer_Tick;
            gc_collect_timer.Start();
        }

        /// <summary>
        /// Forces a full garbage collection every 60 seconds; the timer is stopped around the
        /// collection so a long collection cannot overlap the next tick.
        /// </summary>
        private void Gc_collect_timer_Tick(object sender, EventArgs e)
        {
            gc_collect_timer.Stop();

            GC.Collect();

            gc_collect_timer.Start();
        }

        /// <summary>
        /// Tears down in roughly the reverse order of the constructor: tray icon, then the hook,
        /// then logging last so earlier steps can still log.
        /// </summary>
        ~App()
        {
            bottom_right_taskbar_icon.Dispose();

            IepFunction.FinalMadCHook();
            Log.LogShutDown();
        }

        /// <summary>
        /// Shows the same message in both the bottom-right tray balloon and the top-center window.
        /// A null message picks the start or end text from the eye-protect state; an explicit
        /// message is shown plain. Default timeouts: 5000 ms for the enabled start text, 2000 ms
        /// otherwise, and a caller value always wins. This overload does not touch the balloon
        /// gate; the parameterless and busy variants check it first.
        /// </summary>
        public void ShowBalloonTip(string message, int? time_out)
        {
            if (top_balloon_window == null)
            {
                top_balloon_window = new TopBalloonWindow();
            }

            if (bottom_right_taskbar_icon == null)
            {
                bottom_right_taskbar_icon = (TaskbarIcon)TryFindResource("bottom_right_notify_icon");
            }

            string start_string = (string)TryFindResource("Taskbar_Ballon_StartMessage");
            string end_string = (string)TryFindResource("Taskbar_Ballon_EndMessage");

            // With eye protect enabled the balloon is switched to its larger scene layout, so the
            // default timeout is raised to 5000 ms before the general 2000 ms default applies.
            if (message == null)
            {
                if (iep_setting.IsEnableEyeProtect())
                {
                    message = start_string;
                    bottom_right_balloon.SetBalloonSize(true);
                    bottom_right_balloon.IsSceneShow = true;

                    if (!time_out.HasValue)
                    {
                        time_out = 5000;
                    }
                }
                else
                {
                    message = end_string;
                    bottom_right_balloon.SetBalloonSize(false);
                    bottom_right_balloon.IsSceneShow = false;
                }
            }
            else
            {
                bottom_right_balloon.SetBalloonSize(false);
                bottom_right_balloon.IsSceneShow = false;
            }

            if (!time_out.HasValue)
            {
                time_out = 2000;
            }
            bottom_right_balloon.TimeOut = time_out.Value;

            bottom_right_balloon.BalloonText = message;
            // Hides the action button, which the button variants may have left visible on this
            // shared balloon.
            bottom_right_balloon.ChangeButtonVisibility = Visibility.Collapsed;

            // The position callback is reassigned on every show and is evaluated by the tray icon,
            // so taskbar moves since the last balloon are picked up.
            bottom_right_taskbar_icon.CustomPopupPosition = new TaskbarIcon.GetCustomPopupPosition(GetScreenBottomRightPosition);
            bottom_right_taskbar_icon.ShowCustomBalloon(bottom_right_balloon, PopupAnimation.Slide, time_out);

            top_balloon_window.BalloonText = message;
            top_balloon_window.CustomPopupPosition = new TopBalloonWindow.GetCustomPopupPosition(GetScreenTopCenterPosition);
            top_balloon_window.ShowCustomBalloon(PopupAnimation.Slide, time_out);
        }

        /// <summary>
        /// Decides whether a balloon of the given type may show now and arms the reset timer. No
        /// balloon marked shown: mark it, store type, start timer, return true. Same type still
        /// marked shown: return false, so repeats are dropped. Different type: restart the timer
        /// with the new timeout and return true, letting the new kind replace the old. Example:
        /// Busy at t=0 with 5000 ms, Busy again at t=2000 is dropped, Start at t=3000 shows and
        /// holds the gate until t=5000.
        /// </summary>
        private bool CheckBalloonShow(BalloonType type, int time_out)
        {
            if (balloon_show)
            {
                if (balloon_type == type)
                {
                    return false;
                }
                else
                {
                    balloon_timer.Stop();
                    balloon_type = type;
                    balloon_timer.Interval = TimeSpan.FromMilliseconds(time_out);
                    balloon_timer.Start();

                    return true;
                }
            }
            else
            {
                balloon_show = true;
                balloon_type = type;
                balloon_timer.Interval = TimeSpan.FromMilliseconds(time_out);
                balloon_timer.Start();

                return true;
            }
        }

        /// <summary>
        /// The local balloon_type here shadows the static field; the gate is updated through
        /// CheckBalloonShow. Running gets 5 s and Start gets 2 s, matching the defaults
        /// ShowBalloonTip(null, null) picks.
        /// </summary>
        public void ShowBalloonTip()
        {
            BalloonType balloon_type = iep_setting.IsEnableEyeProtect() ? BalloonType.Running : BalloonType.Start;
            int time_out = (balloon_type == BalloonType.Running) ? 5 * 1000 : 2 * 1000;

            if (!CheckBalloonShow(balloon_type, time_out))
            {
                return;
            }

            if (top_balloon_window == null)
            {
                top_balloon_window = new TopBalloonWindow();
            }

            ShowBalloonTip(null, null);
        }

        /// <summary>
        /// Tray balloon with a toggle button: shows the running or stopped text, and the button
        /// flips eye protect to the opposite of the state read here. enable is captured when the
        /// balloon is built, so the button applies that snapshot's opposite even if the state
        /// changed meanwhile.
        /// </summary>
        public void ShowBalloonTipWithButton()
        {
            BalloonType balloon_type = iep_setting.IsEnableEyeProtect() ? BalloonType.StopButton : BalloonType.StartButton;
            int time_out = 4 * 1000;

            if (!CheckBalloonShow(balloon_type, time_out))
            {
                return;
            }

            if (bottom_right_taskbar_icon == null)
            {
                bottom_right_taskbar_icon = (TaskbarIcon)TryFindResource("bottom_right_notify_icon");
            }

            string running_message = (string)TryFindResource("Taskbar_Ballon_RunningMessage");
            string stopped_message = (string)TryFindResource("Taskbar_Ballon_EndedMessage");
            string close_string = (string)TryFindResource("Taskbar_Ballon_Close");
            string open_string = (string)TryFindResource("Taskbar_Ballon_Open");

            bool enable = iep_setting.IsEnableEyeProtect();

            string message = enable ? running_message : stopped_message;
            string change_string = enable ? close_string : open_string;

            // Resolves App through Application.Current at click time and does nothing if the
            // current application is not an App.
            Action action = () =>
            {
                var app = Application.Current as App;
                if (app != null)
                {
                    app.ExecuteIepProtect(!enable);
                }
            };

            bottom_right_balloon.SetBalloonSize(false);
            bottom_right_balloon.IsSceneShow = false;
            bottom_right_balloon.BalloonText = message;
            bottom_right_balloon.ChangeButtonText = change_string;
            bottom_right_balloon.button_action = action;
            bottom_right_balloon.ChangeButtonVisibility = Visibility.Visible;
            bottom_right_balloon.TimeOut = time_out;

            bottom_right_taskbar_icon.CustomPopupPosition = new TaskbarIcon.GetCustomPopupPosition(GetScreenBottomRightPosition);
            bottom_right_taskbar_icon.ShowCustomBalloon(bottom_right_balloon, PopupAnimation.Slide, time_out);
        }

        /// <summary>
        /// Builds a "busy for" message from iep_setting.GetBusyInterval and shows it in both
        /// balloons for 5 s. Only the Hours, Minutes and Seconds components are read, and the
        /// method returns without showing anything when all three are zero or negative.
        /// </summary>
        public void ShowBusyBalloonTip()
        {
            BalloonType balloon_type = BalloonType.Busy;
            int time_out = 5 * 1000;

            if (!CheckBalloonShow(balloon_type, time_out))
            {
                return;
            }

            TimeSpan span = iep_setting.GetBusyInterval();
            if (span.Hours <= 0 && span.Minutes <= 0 && span.Seconds <= 0)
            {
                return;
            }

            string hour_string = (string)TryFindResource("TopBalloon_Unit_Hour");
            string minute_string = (string)TryFindResource("TopBalloon_Unit_Minute");
            string second_string = (string)TryFindResource("TopBalloon_Unit_Second");

            string delimiter = "";
            // The delimiter is stored in the resources as an integer character code; 0 means parts
            // are joined with no separator.
            int delimiter_code = (int)TryFindResource("TopBalloon_Delimiter");
            if (delimiter_code != 0)
            {
                delimiter += ((char)delimiter_code);
            }

            // Only non-zero parts are appended, and a delimiter goes only between adjacent
            // non-zero parts. Example: 0 h 5 m 30 s gives the minute text, delimiter, then the
            // second text; 2 h 0 m 0 s gives just the hour text.
            StringBuilder time_string = new StringBuilder();
            if (span.Hours > 0)
            {
                time_string.AppendFormat(hour_string, span.Hours);
            }

            if (span.Hours > 0 && span.Minutes > 0)
            {
                time_string.Append(delimiter);
            }

            if (span.Minutes > 0)
            {
                time_string.AppendFormat(minute_string, span.Minutes);
            }

            if (span.Minutes > 0 && span.Seconds > 0)
            {
                time_string.Append(delimiter);
            }

            if (span.Seconds > 0)
            {
                time_string.AppendFormat(second_string, span.Seconds);
            }

            string busy_string = (string)TryFindResource("TopBalloon_BusyMessage");
            // The busy resource is a format string whose {0} receives the assembled duration text.
            string message = string.Format(busy_string, time_string.ToString());

            if (top_balloon_window == null)
            {
                top_balloon_window = new TopBalloonWindow();
            }

            ShowBalloonTip(message, time_out);
        }

        /// <summary>
        /// Warning balloon for the camera-based checks; only DistanceWarn and DarkWarn get text,
        /// any other type shows an empty message. Its button turns off that warning in the main
        /// window's dynamic context and persists it with WriteDynamicInfo.
        /// </summary>
        public void ShowCameraWarnBalloonTip(BalloonType type)
        {
            int time_out = 3 * 1000;

            if (!CheckBalloonShow(type, time_out))
            {
                return;
            }

            if (bottom_right_taskbar_icon == null)
            {
                bottom_right_taskbar_icon = (TaskbarIcon)TryFindResource("bottom_right_notify_icon");
            }

            string start_string = "";
            switch (type)
            {
                case BalloonType.DistanceWarn:
                    start_string = (string)TryFindResource("Taskbar_Ballon_DistanceWarn");
                    break;
                case BalloonType.DarkWarn:
                    start_string = (string)TryFindResource("Taskbar_Ballon_DarkWarn");
                    break;
            }

            string close_string = (string)TryFindResource("Taskbar_Ballon_CloseReminder");

            // Looks up the main window at click time, so a closed or different main window makes
            // the button do nothing.
            Action action = () =>
            {
                var main_window = Application.Current.MainWindow as MainWindow;
                if (main_window == null)
                {
                    return;
                }

                switch (type)
                {
                    case BalloonType.DistanceWarn:
                        main_window.dyn_context.IsEnableDistanceWarn = false;
                        break;
                    case BalloonType.DarkWarn:
                        main_window.dyn_context.IsEnableDarkWarn = false;
                        break;
                }
                main_window.dyn_context.WriteDynamicInfo();
            };

            bottom_right_balloon.SetBalloonSize(false);
            bottom_right_balloon.IsSceneShow = false;
            bottom_right_balloon.BalloonText = start_string;
            bottom_right_balloon.ChangeButtonText = close_string;
            bottom_right_balloon.button_action = action;
            bottom_right_balloon.ChangeButtonVisibility = Visibility.Visible;

            bottom_right_taskbar_icon.CustomPopupPosition = new TaskbarIcon.GetCustomPopupPosition(GetScreenBottomRightPosition);
            bottom_right_taskbar_icon.ShowCustomBalloon(bottom_right_balloon, PopupAnimation.Slide, time_out);
        }

        /// <summary>
        /// Closes the app after a delay (2000 ms by default) without blocking the UI: a worker
        /// thread sleeps, then runs Close_Click on the dispatcher, which ignores its null
        /// arguments.
        /// </summary>
        public void ShutDownDelay(int? time_out = null)
        {
            if (!time_out.HasValue)
            {
                time_out = 2000;
            }

            Thread thread = new Thread(new ThreadStart(() =>
            {
                Thread.Sleep(time_out.Value);
                Current.Dispatcher.Invoke(new Action(() =>
                {
                    Close_Click(null, null);
                }));
            }));
            thread.Start();
        }

        /// <summary>
        /// Delays rather than limits: a worker thread sleeps time_out ms and then queues callback
        /// on this app's dispatcher without waiting for it to run.
        /// </summary>
        public void InvokeAsyncWithTimeout(Action callback, int time_out)
        {
            Thread thread = new Thread(
                new ThreadStart(() =>
                {
                    Thread.Sleep(time_out);
                    this.Dispatcher.InvokeAsync(new Action(() =>
                    {
                        callback.Invoke();
                    }));
                }));
            thread.Start();
        }

        /// <summary>
        /// Restores a minimized main window, switches it to the page recorded in menu, then shows
        /// and focuses it; a menu value outside the listed cases leaves the current page.
        /// </summary>
        public void Activate()
        {
            if (MainWindow.WindowState == WindowState.Minimized)
            {
                MainWindow.WindowState = WindowState.Normal;
            }

            MainWindow main_window = (MainWindow)MainWindow;

            switch (menu)
            {
                case Menu.ZoneMenu:
                    main_window.ShowZonePage();
                    break;
                case Menu.PreviewMenu:
                    main_window.ShowMainPage();
                    break;
                case Menu.SettingMenu:
                    main_window.ShowSettingPage();
                    break;
                case Menu.HelpMenu:
                    main_window.ShowAboutAndHelpPage();
                    break;
                case Menu.AboutMenu:
                    main_window.ShowAboutPage();
                    break;
            }

            MainWindow.Show();
            MainWindow.Activate();
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {
            menu = Menu.ZoneMenu;
            Activate();
        }

        private void Preview_Click(object sender, RoutedEventArgs e)
        {
            menu = Menu.PreviewMenu;
            Activate();
        }

        private void Setting_Click(object sender, RoutedEventArgs e)
        {
            menu = Menu.SettingMenu;
            Activate();
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            menu = Menu.HelpMenu;
            Activate();
        }

        private void About_Click(object sender, RoutedEventArgs e)
        {
            menu = Menu.AboutMenu;
            Activate();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            // Without a MainPage there is no preview to stop, so the app shuts down at once.
            MainPage main_page = (Current.MainWindow as MainWindow)?.main_page as MainPage;
            if (main_page == null)
            {
                this.Shutdown();
                return;
            }

            // Shutdown is deferred until the main page reports its preview canceled; the
            // dispatcher marshal makes Shutdown run on the application's thread whichever thread
            // raises the callback.
            main_page.WaitForPreviewCanceled(()=>
            {
                Current.Dispatcher.Invoke(new Action(() =>
                {
                    this.Shutdown();
                }));
            });
        }

        /// <summary>
        /// Each access builds a new command instance.
        /// </summary>
        public static ICommand HideToTrayCommand
        {
            get => new HideToTrayCommand();
        }

        public static ICommand ThemeCommand
        {
            get => new ThemeCommand();
        }

        /// <summary>
        /// Computes the top-center spot for the top balloon window in physical pixels. The taskbar
        /// edge is inferred from the work area, then WPF units are scaled by DPI/96 (at 144 DPI,
        /// 1280 units become 1920 px). Here primaryScreenHeight is reused as the height the taskbar
        /// takes from the screen, so a top taskbar pushes the window below it. Example: 1920x1080
        /// with a 40 px top bar and a 600 px window gives x = 660, y = 40.
        /// </summary>
        private Hardcodet.Wpf.TaskbarNotification.Interop.Point GetScreenTopCenterPosition()
        {
            AppBarInfo.ScreenEdge screenEdge;
            if (SystemParameters.WorkArea.Left > 0)
            {
                //Taskbar on the Left size
                screenEdge = AppBarInfo.ScreenEdge.Left;
            }
            else if (SystemParameters.WorkArea.Top > 0)
            {
                //Taskbar on the Top size
                screenEdge = AppBarInfo.ScreenEdge.Top;
            }
            else if (SystemParameters.WorkArea.Left == 0 && SystemParameters.WorkArea.Width < SystemParameters.PrimaryScreenWidth)
            {
                //Taskbar on the Right size
                screenEdge = AppBarInfo.ScreenEdge.Right;
            }
            else
            {
                //Taskbar on the Bottom size
                screenEdge = AppBarInfo.ScreenEdge.Bottom;
            }

            // DpiX and Dpi are non-public static properties of SystemParameters, so they are read
            // through reflection; the casts assume both exist and return int.
            System.Reflection.PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            System.Reflection.PropertyInfo dpiProperty = typeof(SystemParameters).GetProperty("Dpi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            int dpiX = (int)dpiXProperty.GetValue(null, null);
            int dpi = (int)dpiProperty.GetValue(null, null);
            int workAreaWidth = (int)(SystemParameters.WorkArea.Width * dpiX / 96);
            int workAreaHeight = (int)(SystemParameters.WorkArea.Height * dpi / 96);
            int primaryScreenWidth = (int)(SystemParameters.PrimaryScreenWidth * dpiX / 96);
            int primaryScreenHeight = (int)(SystemParameters.PrimaryScreenHeight * dpi / 96) - workAreaHeight;
            int offsetWidth = primaryScreenWidth - workAreaWidth;
            int balloonWidth = (int)(top_balloon_window.Width * dpiX / 96);

            int x = 0, y = 0;
            switch (screenEdge)
            {
                case AppBarInfo.ScreenEdge.Left:
                    // With a left taskbar, offsetWidth (screen width minus work area width, i.e.
                    // the bar width) shifts the centered x right past the bar.
                    x = (workAreaWidth - balloonWidth) / 2 + offsetWidth;
                    y = 0;
                    break;
                case AppBarInfo.ScreenEdge.Right:
                    x = (workAreaWidth - balloonWidth) / 2;
                    y = 0;
                    break;
                case AppBarInfo.ScreenEdge.Top:
                    x = (primaryScreenWidth - balloonWidth) / 2;
                    y = primaryScreenHeight;
                    break;
                case AppBarInfo.ScreenEdge.Bottom:
                    x = (primaryScreenWidth - balloonWidth) / 2;
                    y = 0;
                    break;
            }

            Hardcodet.Wpf.TaskbarNotification.Interop.Point point = new Hardcodet.Wpf.TaskbarNotification.Interop.Point() { X = x, Y = y };
            return TrayInfo.GetDeviceCoordinates(point);
        }

        /// <summary>
        /// Computes the top-left corner for the bottom-right balloon in physical pixels, using the
        /// balloon's static width and height scaled by DPI/96. For a bottom taskbar y stops at the
        /// work area, for a right taskbar x stops at the work area, otherwise the full screen edge
        /// is used. Example at 96 DPI: 1920x1080 screen, 40 px bottom bar, 360x120 balloon gives x
        /// = 1560, y = 920.
        /// </summary>
        private Hardcodet.Wpf.TaskbarNotification.Interop.Point GetScreenBottomRightPosition()
        {
            AppBarInfo.ScreenEdge screenEdge;
            if (SystemParameters.WorkArea.Left > 0)
            {
                //Taskbar on the Left size
                screenEdge = AppBarInfo.ScreenEdge.Left;
            }
            else if (SystemParameters.WorkArea.Top > 0)
            {
                //Taskbar on the Top size
                screenEdge = AppBarInfo.ScreenEdge.Top;
            }
            else if (SystemParameters.WorkArea.Left == 0 && SystemParameters.WorkArea.Width < SystemParameters.PrimaryScreenWidth)
            {
                //Taskbar on the Right size
                screenEdge = AppBarInfo.ScreenEdge.Right;
            }
            else
            {
                //Taskbar on the Bottom size
                screenEdge = AppBarInfo.ScreenEdge.Bottom;
            }

            System.Reflection.PropertyInfo dpiXProperty = typeof(SystemParameters).GetProperty("DpiX", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            System.Reflection.PropertyInfo dpiProperty = typeof(SystemParameters).GetProperty("Dpi", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            int dpiX = (int)dpiXProperty.GetValue(null, null);
            int dpi = (int)dpiProperty.GetValue(null, null);
            int workAreaHeight = (int)(SystemParameters.WorkArea.Height * dpi / 96);
            int workAreaWidth = (int)(SystemParameters.WorkArea.Width * dpiX / 96);
            int primaryScreenWidth = (int)(SystemParameters.PrimaryScreenWidth * dpiX / 96);
            int primaryScreenHeight = (int)(SystemParameters.PrimaryScreenHeight * dpi / 96);
            int width = (int)(BottomRightBalloon.width * dpiX / 96);
            int height = (int)(BottomRightBalloon.height * dpi / 96);

            int x = 0, y = 0;
            switch (screenEdge)
            {
                case AppBarInfo.ScreenEdge.Left:
                    x = primaryScreenWidth - width;
                    y = primaryScreenHeight - height;
                    break;
                case AppBarInfo.ScreenEdge.Right:
                    x = workAreaWidth - width;
                    y = primaryScreenHeight - height;
                    break;
                case AppBarInfo.ScreenEdge.Top:
                    x = primaryScreenWidth - width;
                    y = primaryScreenHeight - height;
                    break;
                case AppBarInfo.ScreenEdge.Bottom:
                    x = primaryScreenWidth - width;
                    y = workAreaHeight - height;
                    break;
            }

            Hardcodet.Wpf.TaskbarNotification.Interop.Point point = new Hardcodet.Wpf.TaskbarNotification.Interop.Point() { X = x, Y = y };
            return TrayInfo.GetDeviceCoordinates(point);
        }

        /// <summary>
        /// Runs the action on the UI thread and returns when it is done.
        /// </summary>
        public void Invoke(Action action)
        {
            Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Turns eye protect on or off on a worker thread. The setting is written through Invoke,
        /// which blocks this thread until the UI thread has done it; then the service is started,
        /// the kbmon process restarted if it is not running, and, when change is true, the control
        /// message is sent. Each failure is only logged and the next step still runs.
        /// </summary>
        public void ExecuteIepProtect(bool enable, bool change = true)
        {
            App instance = this;
            Thread thread = new Thread(new ThreadStart(() =>
            {
                instance.Invoke(() =>
                {
                    if (!iep_setting.SetEnableEyeProtect(enable))
                    {
                        Log.LogWarn("Failed to SetEnableEyeProtect");
                    }
                });

                if (!StartIepService())
                {
                    Log.LogWarn("Failed to StartIepService");
                }

                bool restart = false;
                if (!IsIepKbmonRunning())
                {
                    if (!SendRestartKbmonMessage())
                    {
                        Log.LogWarn("Failed to SendRestartKbmonMessage");
                    }
                    else
                    {
                        restart = true;
                    }
                }

                if (change)
                {
                    // The wait before the control message is 4000 ms when a restart message was
                    // just sent successfully and 2000 ms otherwise.
                    Thread.Sleep(restart ? 4000 : 2000);
                    if (!SendControlEyeProtectMessage(enable))
                    {
                        Log.LogWarn("Failed to SendControlEyeProtectMessage");
                    }
                }
            }));
            thread.Start();
        }

        /// <summary>
        /// Tick handler for balloon_timer: stopping it makes the reset one-shot, and clearing the
        /// flag reopens the gate for any balloon type.
        /// </summary>
        private void BalloonShowReset(object sender, EventArgs e)
        {
            balloon_timer.Stop();
            balloon_show = false;
        }

        /// <summary>
        /// Every 60 s checks the screen off the UI thread. The timer is stopped for the duration so
        /// ticks cannot overlap, then restarted after the await resumes on the dispatcher. Work
        /// only runs if the update-screen mutex is taken within 60 s, and the mutex is released in
        /// the same block. When the current score is below 1, a freshly initialized IepFunction
        /// (init result 0 taken as success) is scored, and only a higher score triggers
        /// RefreshPhysicalMonitor on the long-lived instance.
        /// </summary>
        private async void Screen_refresh_timer_Tick(object sender, EventArgs e)
        {
            screen_refresh_timer.Stop();
            screen_refresh_timer.Interval = TimeSpan.FromSeconds(60);

            await Task.Run(() =>
            {
                if (iep_function.AcquireUpdateScreenMutex(60 * 1000))
                {
                    int level = iep_function.TestScreenScore();
                    if (level < 1)
                    {
                        IepFunction new_function = new IepFunction();
                        if (new_function.IepFunctionInitForScreen() == 0)
                        {
                            int new_level = new_function.TestScreenScore();
                            if (new_level > level)
                            {
                                iep_function.RefreshPhysicalMonitor();
                            }
                        }
                    }
                    iep_function.ReleaseUpdateScreenMutex();
                }
            });

            screen_refresh_timer.Start();
        }

        /// <summary>
        /// Same scoring and refresh logic as the timer tick, but run synchronously on the caller's
        /// thread and without taking the update-screen mutex.
        /// </summary>
        public void try_refresh_screen()
        {
            int level = iep_function.TestScreenScore();
            if (level < 1)
            {
                IepFunction new_function = new IepFunction();
                if (new_function.IepFunctionInitForScreen() == 0)
                {
                    int new_level = new_function.TestScreenScore();
                    if (new_level > level)
                    {
                        iep_function.RefreshPhysicalMonitor();
                    }
                }
            }
        }
    }
}
