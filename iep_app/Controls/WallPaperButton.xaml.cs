/*
 * A WPF user control that shows one wallpaper as a clickable tile, sized by ButtonSize, with its
 * cover image fetched over HTTP from CoverAddress. On load it sets a fixed width and height with a
 * rounded clip. Then, unless WallPaperCover is already set, it asks WallPaperZoneHttp for the
 * image and turns it into a WPF ImageSource through a GDI bitmap handle. A failed fetch starts a
 * five-second DispatcherTimer that keeps retrying until a cover arrives or one is set some other
 * way. Clicks on the tile and on its apply button are raised again as two bubbling routed events
 * whose source is the control itself.
 */
using iep_app.Utils;
using System;
using System.Drawing;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace iep_app.Controls
{
    public enum WallPaperButtonSize
    {
        /// <summary>
        /// 96 * 64
        /// </summary>
        Small,
        /// <summary>
        /// 123 * 82
        /// </summary>
        Medium,
        /// <summary>
        /// 168 * 112
        /// </summary>
        Large
    }

    /// <summary>
    /// WallPaperButton.xaml 的交互逻辑
    /// </summary>
    public partial class WallPaperButton : UserControl
    {
        /// <summary>
        /// Frees the GDI bitmap handle made by Bitmap.GetHbitmap; GetWallPaperCover calls it once
        /// the pixels are copied into a BitmapSource, so the handle is not leaked.
        /// </summary>
        [DllImport("gdi32.dll")]
        public static extern bool DeleteObject(IntPtr hObject);

        public string WallPaperId
        {
            get => (string)GetValue(WallPaperIdProperty);
            set => SetValue(WallPaperIdProperty, value);
        }

        public long WallPaperIndex
        {
            get => (long)GetValue(WallPaperIndexProperty);
            set => SetValue(WallPaperIndexProperty, value);
        }

        /// <summary>
        /// Null until a cover is loaded or assigned; both load paths test it for null and skip
        /// fetching when it is set.
        /// </summary>
        public ImageSource? WallPaperCover
        {
            get => (ImageSource)GetValue(WallPaperCoverProperty);
            set => SetValue(WallPaperCoverProperty, value);
        }

        /// <summary>
        /// Passed unchanged to WallPaperZoneHttp.GetWallPaperCoverWithHttp on each fetch and retry;
        /// it defaults to an empty string.
        /// </summary>
        public string CoverAddress
        {
            get => (string)GetValue(CoverAddressProperty);
            set => SetValue(CoverAddressProperty, value);
        }

        public string WallPaperTitle
        {
            get => (string)GetValue(WallPaperTitleProperty);
            set => SetValue(WallPaperTitleProperty, value);
        }

        public double WallPaperHot
        {
            get => (double)GetValue(WallPaperHotProperty);
            set => SetValue(WallPaperHotProperty, value);
        }

        /// <summary>
        /// The code-behind reads this only when the control loads: Small gives 96 by 64, Medium 123
        /// by 82 and Large 168 by 112.
        /// </summary>
        public WallPaperButtonSize ButtonSize
        {
            get => (WallPaperButtonSize)GetValue(ButtonSizeProperty);
            set => SetValue(ButtonSizeProperty, value);
        }

        public Visibility ControlVisibility
        {
            get => (Visibility)GetValue(ControlVisibilityProperty);
            set => SetValue(ControlVisibilityProperty, value);
        }

        /// <summary>
        /// Every property here is registered without two-way binding by default, so a binding that
        /// should write back must ask for TwoWay explicitly.
        /// </summary>
        public static readonly DependencyProperty WallPaperIdProperty = DependencyProperty.
            Register("WallPaperId", typeof(string), typeof(WallPaperButton),
            new FrameworkPropertyMetadata("") { BindsTwoWayByDefault = false });

        public static readonly DependencyProperty WallPaperIndexProperty = DependencyProperty.
            Register("WallPaperIndex", typeof(long), typeof(WallPaperButton),
            new FrameworkPropertyMetadata((long)0) { BindsTwoWayByDefault = false });

        public static readonly DependencyProperty WallPaperCoverProperty = DependencyProperty.
            Register("WallPaperCover", typeof(ImageSource), typeof(WallPaperButton),
            new FrameworkPropertyMetadata((PropertyChangedCallback?)null)
            { BindsTwoWayByDefault = false });

        public static readonly DependencyProperty CoverAddressProperty = DependencyProperty.
            Register("CoverAddress", typeof(string), typeof(WallPaperButton),
            new FrameworkPropertyMetadata("") { BindsTwoWayByDefault = false });

        public static readonly DependencyProperty WallPaperTitleProperty = DependencyProperty.
            Register("WallPaperTitle", typeof(string), typeof(WallPaperButton),
            new FrameworkPropertyMetadata("") { BindsTwoWayByDefault = false });

        public static readonly DependencyProperty WallPaperHotProperty = DependencyProperty.
            Register("WallPaperHot", typeof(double), typeof(WallPaperButton),
            new FrameworkPropertyMetadata(0.0) { BindsTwoWayByDefault = false });

        public static readonly DependencyProperty ButtonSizeProperty = DependencyProperty.
            Register("ButtonSize", typeof(WallPaperButtonSize), typeof(WallPaperButton),
            new FrameworkPropertyMetadata(WallPaperButtonSize.Small) { BindsTwoWayByDefault = false });

        public static readonly DependencyProperty ControlVisibilityProperty = DependencyProperty.
            Register("ControlVisibility", typeof(Visibility), typeof(WallPaperButton),
            new FrameworkPropertyMetadata(Visibility.Collapsed) { BindsTwoWayByDefault = false });

        /// <summary>
        /// Bubbles up the element tree, so any ancestor can handle a tile click and get this
        /// control as the source.
        /// </summary>
        public static readonly RoutedEvent WallPaperButtonClickEvent = EventManager.
            RegisterRoutedEvent("WallPaperButtonClick", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(WallPaperButton));

        public event RoutedEventHandler WallPaperButtonClick
        {
            add => AddHandler(WallPaperButtonClickEvent, value);
            remove => RemoveHandler(WallPaperButtonClickEvent, value);
        }

        /// <summary>
        /// Kept apart from the tile click event, so a parent can tell a click on the apply button
        /// from a click on the tile.
        /// </summary>
        public static readonly RoutedEvent WallPaperApplyButtonClickEvent = EventManager.
            RegisterRoutedEvent("WallPaperApplyButtonClick", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(WallPaperButton));

        public event RoutedEventHandler WallPaperApplyButtonClick
        {
            add => AddHandler(WallPaperApplyButtonClickEvent, value);
            remove => RemoveHandler(WallPaperApplyButtonClickEvent, value);
        }

        /// <summary>
        /// Retry timer for the cover; it is started only after a fetch returns null.
        /// </summary>
        private DispatcherTimer cover_load_timer = new DispatcherTimer();

        public WallPaperButton()
        {
            InitializeComponent();
            // Five seconds pass between a failed fetch and the next try, and the retries have no
            // limit.
            cover_load_timer.Interval = TimeSpan.FromSeconds(5);
            cover_load_timer.Tick += Cover_load_timer_Tick;
        }

        private async void Cover_load_timer_Tick(object? sender, EventArgs e)
        {
            // Stopping first means no new tick fires while this tick's fetch is awaited; the timer
            // is restarted below only when the fetch fails again.
            cover_load_timer.Stop();
            // A cover set in the meantime, by a binding or by an earlier load, ends the retries.
            if (WallPaperCover != null)
                return;
            var cover = await GetWallPaperCover();
            if (cover != null)
                WallPaperCover = cover;
            else
                cover_load_timer.Start();
        }

        /// <summary>
        /// Runs on Loaded and fixes the size from ButtonSize. It clips the grid to rounded corners,
        /// then loads the cover if none is set yet.
        /// </summary>
        private async void me_Loaded(object sender, RoutedEventArgs e)
        {
            switch (ButtonSize)
            {
                case WallPaperButtonSize.Small:
                    this.Height = 64;
                    this.Width = 96;
                    // The clip rectangle uses the width and height just set, so the corners match
                    // the tile; the radius is 4 for Small and Medium and 6 for Large.
                    this.wallpaper_grid.Clip = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height), 4, 4);
                    break;
                case WallPaperButtonSize.Medium:
                    this.Height = 82;
                    this.Width = 123;
                    this.wallpaper_grid.Clip = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height), 4, 4);
                    break;
                case WallPaperButtonSize.Large:
                    this.Height = 112;
                    this.Width = 168;
                    this.wallpaper_grid.Clip = new RectangleGeometry(new Rect(0, 0, this.Width, this.Height), 6, 6);
                    break;
            }
            if (WallPaperCover != null)
                return;
            // A null result hands the work to the timer, which tries again every five seconds.
            var cover = await GetWallPaperCover();
            if (cover != null)
                WallPaperCover = cover;
            else
                cover_load_timer.Start();
        }

        /// <summary>
        /// Returns null when the HTTP helper gives no image; otherwise it copies the image through
        /// a GDI HBITMAP into a BitmapSource.
        /// </summary>
        private async Task<ImageSource?> GetWallPaperCover()
        {
            // The using declaration disposes the downloaded image on both return paths, after it
            // has been copied.
            using var image = await WallPaperZoneHttp.GetWallPaperCoverWithHttp(CoverAddress);
            if (image == null)
                return null;
            using var bitmap = new Bitmap(image);
            // GetHbitmap allocates an unmanaged GDI object that the garbage collector does not
            // free, so the DeleteObject call after the copy is needed.
            var ptr = bitmap.GetHbitmap();
            var bitmap_source = Imaging.CreateBitmapSourceFromHBitmap(ptr, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
            DeleteObject(ptr);
            return bitmap_source;
        }

        private void wallpaper_btn_Click(object sender, RoutedEventArgs e)
        {
            // The source is this control rather than the inner button, so handlers receive the
            // tile along with its wallpaper properties.
            var thisPage = new RoutedEventArgs(WallPaperButtonClickEvent, this);
            this.RaiseEvent(thisPage);
        }

        private void wallpaper_apply_button_Click(object sender, RoutedEventArgs e)
        {
            var thisPage = new RoutedEventArgs(WallPaperApplyButtonClickEvent, this);
            this.RaiseEvent(thisPage);
        }
    }
}
