// Stand-in for the tray-icon library Hardcodet.NotifyIcon.Wpf, which NuGet does not serve here.
// It holds only the members iep_app calls, written from its callers: a tray icon (a Windows Forms
// NotifyIcon with the application icon) whose left click raises TrayLeftMouseUp and whose right
// click opens the ContextMenu, and custom balloons shown in a Popup at CustomPopupPosition that
// close after their timeout.
using System;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Interop;
using System.Windows.Threading;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : FrameworkElement, IDisposable
    {
        /// <summary>Gives the balloon's position in device pixels.</summary>
        public delegate Interop.Point GetCustomPopupPosition();

        public static readonly RoutedEvent TrayLeftMouseUpEvent = EventManager.RegisterRoutedEvent(
            "TrayLeftMouseUp", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(TaskbarIcon));

        public static readonly DependencyProperty ParentTaskbarIconProperty = DependencyProperty.RegisterAttached(
            "ParentTaskbarIcon", typeof(TaskbarIcon), typeof(TaskbarIcon),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits));

        private System.Windows.Forms.NotifyIcon notify_icon;
        private readonly Popup balloon_popup = new Popup { AllowsTransparency = true, StaysOpen = true, Placement = PlacementMode.AbsolutePoint };
        private readonly DispatcherTimer balloon_timer = new DispatcherTimer();

        public event RoutedEventHandler TrayLeftMouseUp
        {
            add { this.AddHandler(TrayLeftMouseUpEvent, value); }
            remove { this.RemoveHandler(TrayLeftMouseUpEvent, value); }
        }

        public GetCustomPopupPosition CustomPopupPosition { get; set; }

        public TaskbarIcon()
        {
            this.balloon_timer.Tick += (s, e) => this.CloseBalloon();
            // The icon shows once the dispatcher is idle, whether the element sits in a tree or,
            // as in App.xaml, is only a resource.
            this.Dispatcher.BeginInvoke(new Action(this.ShowTrayIcon), DispatcherPriority.ApplicationIdle);
        }

        /// <summary>Only a visible element gets a tray icon; a hidden one only hosts balloons.</summary>
        private void ShowTrayIcon()
        {
            if (this.notify_icon != null || this.Visibility != Visibility.Visible)
                return;
            this.notify_icon = new System.Windows.Forms.NotifyIcon { Icon = System.Drawing.SystemIcons.Application, Visible = true };
            this.notify_icon.MouseUp += (s, e) =>
            {
                if (e.Button == System.Windows.Forms.MouseButtons.Left)
                {
                    this.RaiseEvent(new RoutedEventArgs(TrayLeftMouseUpEvent, this));
                }
                else if (e.Button == System.Windows.Forms.MouseButtons.Right && this.ContextMenu != null)
                {
                    this.ContextMenu.Placement = PlacementMode.MousePoint;
                    this.ContextMenu.Opened -= this.ContextMenu_Opened;
                    this.ContextMenu.Opened += this.ContextMenu_Opened;
                    this.ContextMenu.IsOpen = true;
                }
            };
        }

        /// <summary>The menu closes on a click outside it only while its window is in the foreground.</summary>
        private void ContextMenu_Opened(object sender, RoutedEventArgs e)
        {
            if (PresentationSource.FromVisual(this.ContextMenu) is HwndSource source)
                Interop.WinApi.SetForegroundWindow(source.Handle);
        }

        public static TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return (TaskbarIcon)element.GetValue(ParentTaskbarIconProperty);
        }

        /// <summary>Shows balloon at CustomPopupPosition and closes it after timeout ms (null: stays open).</summary>
        public void ShowCustomBalloon(UIElement balloon, PopupAnimation animation, int? timeout)
        {
            this.CloseBalloon();
            balloon.SetValue(ParentTaskbarIconProperty, this);
            Interop.Point position = this.CustomPopupPosition?.Invoke() ?? new Interop.Point();
            double scale = Interop.TrayInfo.DpiScale();
            this.balloon_popup.HorizontalOffset = position.X / scale;
            this.balloon_popup.VerticalOffset = position.Y / scale;
            this.balloon_popup.PopupAnimation = animation;
            this.balloon_popup.Child = balloon;
            this.balloon_popup.IsOpen = true;
            if (timeout.HasValue)
            {
                this.balloon_timer.Interval = TimeSpan.FromMilliseconds(timeout.Value);
                this.balloon_timer.Start();
            }
        }

        public void CloseBalloon()
        {
            this.balloon_timer.Stop();
            this.balloon_popup.IsOpen = false;
            if (this.balloon_popup.Child != null)
            {
                this.balloon_popup.Child.ClearValue(ParentTaskbarIconProperty);
                this.balloon_popup.Child = null;
            }
        }

        /// <summary>Keeps the open balloon open: its close timeout stops.</summary>
        public void ResetBalloonCloseTimer()
        {
            this.balloon_timer.Stop();
        }

        public void Dispose()
        {
            this.notify_icon?.Dispose();
            this.notify_icon = null;
        }
    }
}
