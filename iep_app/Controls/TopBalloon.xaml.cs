/*
 * Shows bindable text in a custom taskbar balloon and lets the mouse control the balloon through
 * its owning TaskbarIcon: clicking the label closes the balloon, and hovering restarts its close
 * timer.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Hardcodet.Wpf.TaskbarNotification;

namespace iep_app.Controls
{
    public partial class TopBalloon : UserControl
    {
        /// <summary>
        /// Defaults to an empty string, so the label stays blank until a value is set or bound.
        /// </summary>
        public static readonly DependencyProperty BalloonTextProperty =
            DependencyProperty.Register("BalloonText", typeof(string), typeof(TopBalloon),
                new FrameworkPropertyMetadata(string.Empty));

        public string BalloonText
        {
            get { return (string)GetValue(BalloonTextProperty); }
            set { SetValue(BalloonTextProperty, value); }
        }

        public TopBalloon()
        {
            InitializeComponent();
        }
        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            var taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);
            taskbarIcon.CloseBalloon();
        }

        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            var taskbarIcon = TaskbarIcon.GetParentTaskbarIcon(this);

            // Restarting the countdown on each hover keeps the balloon open while the user reads
            // it.
            taskbarIcon.ResetBalloonCloseTimer();
           
        }
    }
}
