using System.Windows;
using System.Windows.Controls.Primitives;
using Hardcodet.Wpf.TaskbarNotification;
using iep_app.Controls;

namespace iep_app.Windows
{
    /// <summary>
    /// Shows the top-centre balloon. It is a second, hidden tray icon that hosts one TopBalloon,
    /// so the balloon finds its parent icon for closing and for the close timer, and it never
    /// becomes the application's main window.
    /// </summary>
    public class TopBalloonWindow : TaskbarIcon
    {
        private readonly TopBalloon top_balloon = new TopBalloon();

        public TopBalloonWindow()
        {
            this.Visibility = Visibility.Collapsed;
            // The position maths in App centres the balloon by this width.
            this.Width = 400;
            this.top_balloon.Width = this.Width;
        }

        public string BalloonText
        {
            get { return this.top_balloon.BalloonText; }
            set { this.top_balloon.BalloonText = value; }
        }

        public void ShowCustomBalloon(PopupAnimation animation, int? timeout)
        {
            base.ShowCustomBalloon(this.top_balloon, animation, timeout);
        }
    }
}
