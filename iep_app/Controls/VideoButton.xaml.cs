/*
 * Shows one video entry and fetches its cover over HTTP once the control loads. LoadVideoCover is
 * shared by the Loaded handler and a 5 s retry timer. A failed fetch starts the timer, and each
 * tick stops it and calls LoadVideoCover again, so retries go on until a cover arrives. Once a
 * cover is set, further fetches are skipped. The click handler opens VideoAddress with
 * Process.Start, then posts a view for VideoId and raises VideoHot locally only when the post
 * reports success.
 */
using iep_app.Utils;
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace iep_app.Controls
{
    /// <summary>
    /// One video of the video zone: its cover, title, date and hot count. A click opens the video
    /// and counts one more view.
    /// </summary>
    public partial class VideoButton : UserControl
    {
        public string VideoId
        {
            get => (string)GetValue(VideoIdProperty);
            set => SetValue(VideoIdProperty, value);
        }

        public ImageSource VideoCover
        {
            get => (ImageSource)GetValue(VideoCoverProperty);
            set => SetValue(VideoCoverProperty, value);
        }

        public string CoverAddress
        {
            get => (string)GetValue(CoverAddressProperty);
            set => SetValue(CoverAddressProperty, value);
        }

        public string VideoTitle
        {
            get => (string)GetValue(VideoTitleProperty);
            set => SetValue(VideoTitleProperty, value);
        }

        /// <summary>
        /// A double that video_btn_Click raises by one for each view the server confirms.
        /// </summary>
        public double VideoHot
        {
            get => (double)GetValue(VideoHotProperty);
            set => SetValue(VideoHotProperty, value);
        }

        public DateTime CreateTime
        {
            get => (DateTime)GetValue(CreateTimeProperty);
            set => SetValue(CreateTimeProperty, value);
        }

        public string VideoAddress
        {
            get => (string)GetValue(VideoAddressProperty);
            set => SetValue(VideoAddressProperty, value);
        }

        public static readonly DependencyProperty VideoIdProperty = DependencyProperty.
            Register("VideoId", typeof(string), typeof(VideoButton), new FrameworkPropertyMetadata(""));

        public static readonly DependencyProperty VideoCoverProperty = DependencyProperty.
            Register("VideoCover", typeof(ImageSource), typeof(VideoButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty CoverAddressProperty = DependencyProperty.
            Register("CoverAddress", typeof(string), typeof(VideoButton), new FrameworkPropertyMetadata(""));

        public static readonly DependencyProperty VideoTitleProperty = DependencyProperty.
            Register("VideoTitle", typeof(string), typeof(VideoButton), new FrameworkPropertyMetadata(""));

        public static readonly DependencyProperty VideoHotProperty = DependencyProperty.
            Register("VideoHot", typeof(double), typeof(VideoButton), new FrameworkPropertyMetadata(0.0));

        /// <summary>
        /// Stays DateTime.MinValue until a create time is bound or set.
        /// </summary>
        public static readonly DependencyProperty CreateTimeProperty = DependencyProperty.
            Register("CreateTime", typeof(DateTime), typeof(VideoButton), new FrameworkPropertyMetadata(DateTime.MinValue));

        public static readonly DependencyProperty VideoAddressProperty = DependencyProperty.
            Register("VideoAddress", typeof(string), typeof(VideoButton), new FrameworkPropertyMetadata(""));

        /// <summary>
        /// Each button owns one timer, which runs only between a failed cover fetch and its next
        /// tick.
        /// </summary>
        private DispatcherTimer cover_load_timer = new DispatcherTimer();

        public VideoButton()
        {
            InitializeComponent();
            // A cover that fails to load is tried again every 5 s, as WallPaperButton does.
            cover_load_timer.Interval = TimeSpan.FromSeconds(5);
            cover_load_timer.Tick += Cover_load_timer_Tick;
        }

        private async void Cover_load_timer_Tick(object sender, EventArgs e)
        {
            // The timer is stopped before the await, so it cannot tick again while this fetch is
            // running; a new failure starts it again.
            cover_load_timer.Stop();
            await LoadVideoCover();
        }

        /// <summary>
        /// Loaded can fire again when the control is added back to the visual tree. The VideoCover
        /// check in LoadVideoCover skips the fetch once a cover is set.
        /// </summary>
        private async void me_Loaded(object sender, RoutedEventArgs e)
        {
            await LoadVideoCover();
        }

        private async Task LoadVideoCover()
        {
            if (VideoCover != null)
                return;
            // The downloaded image is disposed when the method returns, after
            // GetImageSourceFromImage has made the ImageSource from it.
            using var image = await VideoZoneHttp.GetVideoCoverWithHttp(CoverAddress);
            // A null image leaves the cover empty and schedules one more try 5 s later.
            if (image == null)
            {
                cover_load_timer.Start();
                return;
            }
            VideoCover = WallPaperInfo.GetImageSourceFromImage(image);
        }

        /// <summary>
        /// Opens the video with the shell; the hot count goes up once the server has counted it.
        /// </summary>
        private async void video_btn_Click(object sender, RoutedEventArgs e)
        {
            // An empty or null address opens nothing, and no view is posted.
            if (string.IsNullOrEmpty(VideoAddress))
                return;
            Process.Start(VideoAddress);
            // VideoHot rises only when the post returns true. For example, 41 becomes 42 once the
            // server accepts the view and stays 41 otherwise.
            if (await VideoZoneHttp.PostVideoHotWithHttp(VideoId))
            {
                VideoHot += 1;
            }
        }
    }
}
