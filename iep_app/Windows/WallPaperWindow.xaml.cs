/*
 * Code-behind for a wallpaper window sized to the primary screen's work area beside the taskbar.
 * Its left, right and apply buttons do no work here; their clicks are re-raised as bubbling routed
 * events on the window for the owner to handle. The image and the enabled state of the left and
 * right buttons are exposed as dependency properties. display_applied_info shows a confirmation
 * panel that a two-second timer hides again, and closing only hides the window so the instance can
 * be shown again.
 */
using System;
using System.Windows;
using Hardcodet.Wpf.TaskbarNotification.Interop;
using System.Windows.Threading;

namespace iep_app.Windows
{
    /// <summary>
    /// WallPaperWindow.xaml 的交互逻辑
    /// </summary>
    public partial class WallPaperWindow : Window
    {
        /// <summary>
        /// A single timer is reused by every display_applied_info call; stopping it on the first
        /// tick makes it one-shot.
        /// </summary>
        private DispatcherTimer applied_info_timer = new DispatcherTimer();

        public static readonly DependencyProperty WallPaperSourceProperty = DependencyProperty.Register("WallPaperSource", typeof(System.Windows.Media.ImageSource), typeof(WallPaperWindow), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Bubble routing lets handlers attached to the window or any element above it receive
        /// these events.
        /// </summary>
        public static readonly RoutedEvent WallPaperLeftButtonClickEvent = EventManager.RegisterRoutedEvent("WallPaperLeftButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WallPaperWindow));

        public event RoutedEventHandler WallPaperLeftButtonClick
        {
            add { AddHandler(WallPaperLeftButtonClickEvent, value); }
            remove { RemoveHandler(WallPaperLeftButtonClickEvent, value); }
        }

        public static readonly RoutedEvent WallPaperRightButtonClickEvent = EventManager.RegisterRoutedEvent("WallPaperRightButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WallPaperWindow));

        public event RoutedEventHandler WallPaperRightButtonClick
        {
            add { AddHandler(WallPaperRightButtonClickEvent, value); }
            remove { RemoveHandler(WallPaperRightButtonClickEvent, value); }
        }

        public static readonly RoutedEvent WallPaperApplyButtonClickEvent = EventManager.RegisterRoutedEvent("WallPaperApplyButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(WallPaperWindow));

        public event RoutedEventHandler WallPaperApplyButtonClick
        {
            add { AddHandler(WallPaperApplyButtonClickEvent, value); }
            remove { RemoveHandler(WallPaperApplyButtonClickEvent, value); }
        }

        public static readonly DependencyProperty LeftButtonEnableProperty = DependencyProperty.Register("LeftButtonEnable", typeof(bool), typeof(WallPaperWindow), new FrameworkPropertyMetadata(false, null));

        public static readonly DependencyProperty RightButtonEnableProperty = DependencyProperty.Register("RightButtonEnable", typeof(bool), typeof(WallPaperWindow), new FrameworkPropertyMetadata(false, null));

        public System.Windows.Media.ImageSource WallPaperSource
        {
            get { return (System.Windows.Media.ImageSource)GetValue(WallPaperSourceProperty); }
            set { SetValue(WallPaperSourceProperty, value); }
        }

        public bool LeftButtonEnable
        {
            get { return (bool)GetValue(LeftButtonEnableProperty); }
            set { SetValue(LeftButtonEnableProperty, value); }
        }

        public bool RightButtonEnable
        {
            get { return (bool)GetValue(RightButtonEnableProperty); }
            set { SetValue(RightButtonEnableProperty, value); }
        }

        public WallPaperWindow()
        {
            InitializeComponent();

            // Counted from the most recent display_applied_info call, because each call restarts
            // the timer.
            applied_info_timer.Interval = TimeSpan.FromSeconds(2);
            applied_info_timer.Tick += Applied_info_timer_Tick;
        }

        private void Applied_info_timer_Tick(object sender, EventArgs e)
        {
            applied_info_bd.Visibility = System.Windows.Visibility.Collapsed;
            applied_info_timer.Stop();
        }

        public void display_applied_info()
        {
            // Stopping first resets the countdown, so a second call within two seconds keeps the
            // panel up for a full two seconds from that call.
            applied_info_timer.Stop();

            applied_info_bd.Visibility = System.Windows.Visibility.Visible;

            applied_info_timer.Start();
        }

        private void wallpaper_left_button_Click(object sender, RoutedEventArgs e)
        {
            // The window is passed as the source, so handlers see the window rather than the inner
            // button as e.Source.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(WallPaperLeftButtonClickEvent, this);
            RaiseEvent(newEventArgs);
        }

        private void wallpaper_apply_button_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(WallPaperApplyButtonClickEvent, this);
            RaiseEvent(newEventArgs);
        }

        private void wallpaper_exit_button_Click(object sender, RoutedEventArgs e)
        {
            exit_wallpaper_window();
        }

        private void wallpaper_right_button_Click(object sender, RoutedEventArgs e)
        {
            RoutedEventArgs newEventArgs = new RoutedEventArgs(WallPaperRightButtonClickEvent, this);
            RaiseEvent(newEventArgs);
        }

        private void me_Loaded(object sender, RoutedEventArgs e)
        {
            // Position is computed on load and on every visibility change, so a window shown again
            // follows a taskbar that has since moved.
            SetPositionAndSize();
            // 应用成功提示默认不可见
            applied_info_bd.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void close_button_Click(object sender, RoutedEventArgs e)
        {
            exit_wallpaper_window();
        }

        private void me_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Cancelling keeps the window object alive for reuse, with Hide taking the place of
            // closing.
            e.Cancel = true;
            Hide();
        }

        private void me_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            SetPositionAndSize();
        }

        private void SetPositionAndSize()
        {
            // Infers the taskbar edge from the work area on the primary screen. A positive left
            // offset means a left taskbar, a positive top offset a top one, and a full-left but
            // narrower area a right one; anything else counts as bottom.
            AppBarInfo.ScreenEdge edge;
            if(SystemParameters.WorkArea.Left > 0)
            {
                edge = AppBarInfo.ScreenEdge.Left;
            }
            else if(SystemParameters.WorkArea.Top > 0)
            {
                edge = AppBarInfo.ScreenEdge.Top;
            }
            else if(SystemParameters.WorkArea.Left == 0 && SystemParameters.WorkArea.Width < SystemParameters.PrimaryScreenWidth)
            {
                edge = AppBarInfo.ScreenEdge.Right;
            }
            else
            {
                edge = AppBarInfo.ScreenEdge.Bottom;
            }

            int nWorkAreaHeight = (int)System.Windows.SystemParameters.WorkArea.Height;
            int nWorkAreaWidth = (int)System.Windows.SystemParameters.WorkArea.Width;
            int nPrimaryScreenWidth = (int)System.Windows.SystemParameters.PrimaryScreenWidth;
            int nPrimaryScreenHeight = (int)System.Windows.SystemParameters.PrimaryScreenHeight;

            this.WindowStartupLocation = System.Windows.WindowStartupLocation.Manual;
            // The window takes the work-area size, and its origin moves past the taskbar only when
            // the taskbar is on the top or left.
            this.Width = nWorkAreaWidth;
            this.Height = nWorkAreaHeight;
            switch (edge)
            {
                case AppBarInfo.ScreenEdge.Top:
                    this.Left = 0;
                    // Example: a 1080-high screen with a 40-high top taskbar has a work area 1040
                    // high, so Top becomes 40.
                    this.Top = nPrimaryScreenHeight - nWorkAreaHeight;
                    break;
                case AppBarInfo.ScreenEdge.Right:
                    this.Left = 0;
                    this.Top = 0;
                    break;
                case AppBarInfo.ScreenEdge.Left:
                    // Example: a 1920-wide screen with a 60-wide left taskbar gives Left = 1920 -
                    // 1860 = 60.
                    this.Left = nPrimaryScreenWidth - nWorkAreaWidth;
                    this.Top = 0;
                    break;
                case AppBarInfo.ScreenEdge.Bottom:
                    this.Left = 0;
                    this.Top = 0;
                    break;
                default:
                    break;
            }
        }

        private void exit_wallpaper_window()
        {
            // 隐藏应用成功提示
            applied_info_bd.Visibility = System.Windows.Visibility.Collapsed;
            // Setting DialogResult works only for a window opened with ShowDialog and throws
            // InvalidOperationException otherwise. It starts a close, which me_Closing turns into
            // Hide, and the panel collapsed above stays hidden the next time the window is shown.
            this.DialogResult = true;
        }
    }
}
