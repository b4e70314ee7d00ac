/*
 * Shows a paged grid of video buttons and a popup of title suggestions, both filled from
 * VideoZoneHttp. complete_search fills video_wp 30 items a page; it runs on load, on the search
 * and retry buttons, on a suggestion click, and when video_sv is scrolled to the bottom.
 * Search_timer_Tick checks the text box once a second and refills search_sp with title buttons 14
 * a page; scrolling search_sv to the bottom appends more. Each path has its own one-slot
 * semaphore, so overlapping async handlers on the same list run one after another. Setting
 * VideoZoneState swaps the video grid and the error panel through its change callback.
 */
using iep_app.Utils;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Button = System.Windows.Controls.Button;
using Label = System.Windows.Controls.Label;
using UserControl = System.Windows.Controls.UserControl;

namespace iep_app.Pages
{
    /// <summary>
    /// VideoZonePage.xaml 的交互逻辑
    /// </summary>
    public partial class VideoZonePage : Page
    {
        /// <summary>
        /// Stays MinValue until a complete search succeeds. Together with a non-null video_infos it
        /// makes a Refresh call return early, so a later Loaded event does not fetch again.
        /// </summary>
        private DateTime last_update_time = DateTime.MinValue;
        /// <summary>
        /// Items behind the buttons in video_wp. Initialize and Refresh replace the list; Add
        /// appends to it.
        /// </summary>
        List<VideoInfo> video_infos = null;
        const long page_size = 30;
        /// <summary>
        /// Last page of the main list that was fetched. Add mode requests the page after it.
        /// </summary>
        long last_page_number = 0;
        /// <summary>
        /// Recomputed only by non-Add complete searches. It stays 0 until the first one succeeds,
        /// so an earlier Add fetches nothing.
        /// </summary>
        long max_page_number;
        /// <summary>
        /// Text of the last successful complete search, or null before the first one. Add and
        /// Refresh reuse it, and search_tb_TextChanged compares the box against it to enable the
        /// search button.
        /// </summary>
        string last_complete_search = null;
        /// <summary>
        /// Text the suggestions currently reflect. While it is null, scrolling the suggestion list
        /// loads nothing.
        /// </summary>
        string last_simple_search = null;
        DispatcherTimer search_timer;
        List<VideoInfo> search_video_infos = null;
        const long search_page_size = 14;
        long search_last_page_number = 0;
        long search_max_page_number;
        /// <summary>
        /// Only one complete_search runs at a time. Repeated ScrollChanged events at the bottom
        /// would otherwise request the same page twice and duplicate buttons.
        /// </summary>
        SemaphoreSlim complete_search_sema = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Shared by the timer tick and the suggestion scroll handler, so paging always works
        /// against a settled last_simple_search.
        /// </summary>
        SemaphoreSlim simple_search_sema = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Defaults to Unknown, and each change runs videozonestate_changed to switch which panel
        /// is visible.
        /// </summary>
        internal static readonly DependencyProperty VideoZoneStateProperty = DependencyProperty.Register("VideoZoneState", typeof(NetworkAndSearchState), typeof(VideoZonePage), new FrameworkPropertyMetadata(NetworkAndSearchState.Unknown, new System.Windows.PropertyChangedCallback(VideoZoneStateChangedCallback)));
        internal NetworkAndSearchState VideoZoneState { get => (NetworkAndSearchState)GetValue(VideoZoneStateProperty); set => SetValue(VideoZoneStateProperty, value); }
        /// <summary>
        /// Kept equal to the number of suggestion buttons in search_sp.
        /// </summary>
        internal static readonly DependencyProperty SimpleSearchCountProperty = DependencyProperty.Register("SimpleSearchCount", typeof(int), typeof(VideoZonePage), new FrameworkPropertyMetadata(0));
        internal int SimpleSearchCount { get => (int)GetValue(SimpleSearchCountProperty); set => SetValue(SimpleSearchCountProperty, value); }
        /// <summary>
        /// Set true when the text box gains focus or gets non-empty text. Set false when it loses
        /// focus or the main window becomes hidden.
        /// </summary>
        internal static readonly DependencyProperty SimpleSearchShowProperty = DependencyProperty.Register("SimpleSearchShow", typeof(bool), typeof(VideoZonePage), new FrameworkPropertyMetadata(false));
        internal bool SimpleSearchShow { get => (bool)GetValue(SimpleSearchShowProperty); set => SetValue(SimpleSearchShowProperty, value); }
        /// <summary>
        /// The timer starts at once and ticks every second for the page's lifetime.
        /// Application.Current.MainWindow is used without a null check, so it must already exist.
        /// Setting Normal at the end moves the state off its Unknown default, which fires the
        /// callback and shows the video scroller.
        /// </summary>
        public VideoZonePage()
        {
            InitializeComponent();

            search_timer = new DispatcherTimer();
            search_timer.Interval = TimeSpan.FromSeconds(1);
            search_timer.Tick += Search_timer_Tick;
            search_timer.Start();

            var main_window = System.Windows.Application.Current.MainWindow;
            main_window.LocationChanged += Main_window_LocationChanged;
            main_window.SizeChanged += Main_window_SizeChanged;
            main_window.IsVisibleChanged += Main_window_IsVisibleChanged;

            VideoZoneState = NetworkAndSearchState.Normal;
        }

        /// <summary>
        /// Asks the main window to show the zone page; nothing happens if the main window is not a
        /// MainWindow.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var w = System.Windows.Application.Current?.MainWindow as MainWindow;
            w?.ShowZonePage();
        }

        /// <summary>
        /// Refresh mode fetches page 1 only on the first load, or after a failed one. Later loads
        /// return early. If the fetch fails, the search button is enabled so the user can try
        /// again.
        /// </summary>
        private async void me_Loaded(object sender, RoutedEventArgs e)
        {
            bool success = await complete_search(SearchMode.Refresh);
            if (!success)
            {
                search_btn.IsEnabled = true;
            }
        }

        /// <summary>
        /// ScrollChanged is also raised when the extent or viewport changes. So while the content
        /// is shorter than the view, both values are 0 and another page is requested, until
        /// max_page_number is reached.
        /// </summary>
        private async void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (video_sv.VerticalOffset == video_sv.ScrollableHeight)
            {
                await complete_search(SearchMode.Add);
            }
        }

        /// <summary>
        /// Resets the state to Normal before searching so a previous error panel gives way. After
        /// success the text equals last_complete_search, so the button is disabled. Clearing focus
        /// also hides the suggestion popup through search_tb_IsKeyboardFocusedChanged.
        /// </summary>
        private async void search_btn_Click(object sender, RoutedEventArgs e)
        {
            VideoZoneState = NetworkAndSearchState.Normal;
            bool success = await complete_search(SearchMode.Initialize);
            if (success)
            {
                if (search_tb.IsKeyboardFocused)
                {
                    Keyboard.ClearFocus();
                }
                search_btn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Initialize searches the text box. Add and Refresh reuse last_complete_search, or an
        /// empty string if there is none. Non-Add modes first fetch the total count to set
        /// max_page_number, then load page 1 and replace the grid; Add loads last_page_number + 1
        /// and appends to it. On success it records the text and the time.
        /// </summary>
        private async Task<bool> complete_search(SearchMode mode = SearchMode.Refresh)
        {
            try
            {
                await complete_search_sema.WaitAsync();
                // A Refresh after any successful load is a no-op that reports success.
                if (mode == SearchMode.Refresh &&
                    video_infos != null &&
                    last_update_time != DateTime.MinValue)
                {
                    return true;
                }
                string cur_text = "";
                switch (mode)
                {
                    case SearchMode.Initialize:
                        cur_text = search_tb.Text;
                        break;
                    case SearchMode.Add:
                        if (last_complete_search != null)
                        {
                            cur_text = last_complete_search;
                        }
                        break;
                    case SearchMode.Refresh:
                        if (last_complete_search != null)
                        {
                            cur_text = last_complete_search;
                        }
                        break;
                }
                bool success = true;
                bool go_on = true;
                //更新最大页数
                if (mode != SearchMode.Add)
                {
                    // A null count means the request failed: NetworkError is shown, no page is
                    // fetched, and false is returned.
                    var count = await VideoZoneHttp.GetVideoListCountWithHttp(cur_text);
                    if (count == null)
                    {
                        VideoZoneState = NetworkAndSearchState.NetworkError;
                        success = false;
                        go_on = false;
                    }
                    else
                    {
                        // Ceiling division, e.g. count 61 gives ceil(2.03) = 3 pages; count 30
                        // gives 1; count 0 gives 0, which takes the empty branch.
                        max_page_number = (long)Math.Ceiling(((double)count.Value) / page_size);
                        if (max_page_number < 1)
                        {
                            // An empty result clears the old items and buttons and shows
                            // EmptySearch. success stays true, so the text is still recorded and
                            // the button disabled.
                            if (video_infos != null)
                            {
                                video_infos.Clear();
                            }
                            else
                            {
                                video_infos = new List<VideoInfo>();
                            }
                            video_wp.Children.Clear();
                            last_page_number = 0;
                            VideoZoneState = NetworkAndSearchState.EmptySearch;
                            go_on = false;
                        }
                    }
                }
                
                //要获取的页数
                long page_number = 1;
                if (mode == SearchMode.Add)
                {
                    page_number = last_page_number + 1;
                }
                // An Add past the last page makes no request, yet it still counts as success and
                // updates last_complete_search and last_update_time.
                if (go_on && page_number <= max_page_number)
                {
                    var list = await VideoZoneHttp.GetVideoListWithHttp(page_size, page_number, cur_text);
                    // A failed page fetch leaves the existing items in place and last_page_number
                    // unchanged, so the next scroll retries the same page.
                    if(list == null)
                    {
                        VideoZoneState = NetworkAndSearchState.NetworkError;
                        success = false;
                    }
                    else
                    {
                        //刷新视频列表
                        if (mode == SearchMode.Add)
                        {
                            if(video_infos == null)
                            {
                                video_infos = list;
                            }
                            else
                            {
                                video_infos.AddRange(list);
                            }
                        }
                        else
                        {
                            // Initialize and Refresh discard the previous results and their
                            // buttons before showing page 1.
                            if(video_infos != null)
                            {
                                video_infos.Clear();
                            }
                            video_infos = list;
                            video_wp.Children.Clear();
                        }
                        //更新最后一页码
                        last_page_number = page_number;
                        //创建控件
                        foreach (var c in list)
                        {
                            var vb = new iep_app.Controls.VideoButton();
                            vb.VideoId = c.id;
                            vb.CoverAddress = c.cover_address;
                            vb.VideoTitle = c.title;
                            vb.VideoHot = c.hot;
                            vb.CreateTime = c.create_time;
                            vb.VideoAddress = c.video_address;
                            video_wp.Children.Add(vb);
                        }
                        // An empty page leaves the state as it was, so a prior EmptySearch or
                        // NetworkError stays visible.
                        if (list.Count != 0)
                        {
                            VideoZoneState = NetworkAndSearchState.Normal;
                        }
                    }
                }
                if (success)
                {
                    last_complete_search = cur_text;
                    last_update_time = DateTime.Now;
                }
                return success;
            }
            finally
            {
                // Released in finally so an exception or early return cannot leave later searches
                // waiting forever.
                complete_search_sema.Release();
            }
        }

        /// <summary>
        /// Appends the next page of suggestions when search_sv reaches the bottom. Failures and the
        /// last page end silently; no error state is shown for suggestions.
        /// </summary>
        private async void search_sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            try
            {
                await simple_search_sema.WaitAsync();
                if (search_sv.VerticalOffset == search_sv.ScrollableHeight)
                {
                    if (last_simple_search == null)
                    {
                        return;
                    }
                    long page_number = search_last_page_number + 1;
                    // E.g. 30 matches give ceil(30 / 14) = 3 pages, so a fourth page is never
                    // requested.
                    if (page_number > search_max_page_number)
                    {
                        return;
                    }
                    var list = await VideoZoneHttp.GetVideoListWithHttp(search_page_size, page_number, last_simple_search);
                    if (list == null)
                    {
                        return;
                    }
                    //更新最后一页码
                    search_last_page_number = page_number;
                    //刷新视频列表
                    if (search_video_infos == null)
                    {
                        search_video_infos = list;
                    }
                    else
                    {
                        search_video_infos.AddRange(list);
                    }
                    //添加子按钮
                    foreach (var c in list)
                    {
                        // Built the same way as in Search_timer_Tick. TryFindResource returns null
                        // for a missing key, which leaves Foreground or Style null. Focusable is
                        // false so clicking a suggestion does not take keyboard focus from the
                        // text box.
                        var bt = new Button();
                        bt.Margin = new Thickness(7, 4, 7, 4);
                        bt.FontSize = 14;
                        bt.FontWeight = FontWeights.Regular;
                        bt.Foreground = (SolidColorBrush)TryFindResource("Theme.VideoZonePage.SearchItem.Button.Foreground");
                        bt.Content = c.title;
                        bt.Click += Search_item_btn_Click;
                        bt.Focusable = false;
                        bt.Style = (Style)TryFindResource("LongTextButtonStyle");
                        bt.HorizontalAlignment = HorizontalAlignment.Stretch;
                        bt.HorizontalContentAlignment = HorizontalAlignment.Left;
                        search_sp.Children.Add(bt);
                    }
                    SimpleSearchCount = search_sp.Children.Count;
                }
            }
            finally
            {
                simple_search_sema.Release();
            }
        }
        /// <summary>
        /// Copies the clicked title into the text box, which raises TextChanged, then runs a full
        /// search exactly as the search button does.
        /// </summary>
        private async void Search_item_btn_Click(object sender, RoutedEventArgs e)
        {
            var bt = sender as Button;
            if (bt == null)
            {
                return;
            }
            VideoZoneState = NetworkAndSearchState.Normal;
            search_tb.Text = (string)bt.Content;
            bool success = await complete_search(SearchMode.Initialize);
            if (success)
            {
                if (search_tb.IsKeyboardFocused)
                {
                    Keyboard.ClearFocus();
                }
                search_btn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Non-empty text opens the popup, but empty text does not close it. The button is enabled
        /// only while the text differs from the last successful complete search, so re-running the
        /// same search requires edits.
        /// </summary>
        private void search_tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            var t = (sender as TextBox).Text;
            if (t != "")
            {
                SimpleSearchShow = true;
            }
            if (t != last_complete_search)
            {
                search_btn.IsEnabled = true;
            }
            else
            {
                search_btn.IsEnabled = false;
            }
        }

        /// <summary>
        /// Stopping the timer first keeps ticks from piling up during the awaits. It is restarted
        /// on both the unchanged-text path and the normal path.
        /// </summary>
        private async void Search_timer_Tick(object sender, EventArgs e)
        {
            try
            {
                search_timer.Stop();
                await simple_search_sema.WaitAsync();
                string cur_text = search_tb.Text;
                // Unchanged text makes no request. After a failure last_simple_search is not
                // updated, so the next tick retries the same text.
                if (cur_text == last_simple_search)
                {
                    search_timer.Start();
                    return;
                }
                bool success = true;
                //更新最大页数
                var count = await VideoZoneHttp.GetVideoListCountWithHttp(cur_text);
                // On a failed count the old suggestions stay as they are.
                if (count == null)
                {
                    success = false;
                }
                else
                {
                    // E.g. 14 matches give 1 page, 15 give 2, and 0 give 0, which clears the popup
                    // list.
                    search_max_page_number = (long)Math.Ceiling(((double)count.Value) / search_page_size);
                    if (search_max_page_number < 1)
                    {
                        //清除控件
                        if (search_video_infos != null)
                        {
                            search_video_infos.Clear();
                        }
                        search_sp.Children.Clear();
                        SimpleSearchCount = search_sp.Children.Count;
                        search_last_page_number = 0;
                    }
                    else
                    {
                        //要获取的页数
                        long page_number = 1;
                        // Each new text restarts the suggestions from page 1;
                        // search_sv_ScrollChanged loads the later pages.
                        var list = await VideoZoneHttp.GetVideoListWithHttp(search_page_size, page_number, cur_text);
                        if (list == null)
                        {
                            success = false;
                        }
                        else
                        {
                            //更新最后一页码
                            if (search_video_infos != null)
                            {
                                search_video_infos.Clear();
                            }
                            search_sp.Children.Clear();
                            search_last_page_number = page_number;
                            search_video_infos = list;
                            foreach (var c in search_video_infos)
                            {
                                var bt = new Button();
                                bt.Margin = new Thickness(7, 4, 7, 4);
                                bt.FontSize = 14;
                                bt.FontWeight = FontWeights.Regular;
                                bt.Foreground = (SolidColorBrush)TryFindResource("Theme.VideoZonePage.SearchItem.Button.Foreground");
                                bt.Content = c.title;
                                bt.Click += Search_item_btn_Click;
                                bt.Focusable = false;
                                bt.Style = (Style)TryFindResource("LongTextButtonStyle");
                                bt.HorizontalAlignment = HorizontalAlignment.Stretch;
                                bt.HorizontalContentAlignment = HorizontalAlignment.Left;
                                search_sp.Children.Add(bt);
                            }
                            SimpleSearchCount = search_sp.Children.Count;
                        }
                    }
                }
                if (success)
                {
                    last_simple_search = cur_text;
                }
                search_timer.Start();
            }
            finally
            {
                simple_search_sema.Release();
            }
        }

        /// <summary>
        /// Keeps the open popup aligned with the text box when the window resizes.
        /// </summary>
        private void Main_window_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            PopupUpdatePosition();
        }

        /// <summary>
        /// A Popup does not follow its owner window when it moves, so it is repositioned here.
        /// </summary>
        private void Main_window_LocationChanged(object sender, EventArgs e)
        {
            PopupUpdatePosition();
        }

        /// <summary>
        /// Closes the suggestions when the main window stops being visible.
        /// </summary>
        private void Main_window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (!System.Windows.Application.Current.MainWindow.IsVisible)
            {
                SimpleSearchShow = false;
            }
        }

        /// <summary>
        /// Popup exposes no public way to reposition itself, so its non-public instance method
        /// UpdatePosition is invoked through reflection, only while the popup is open.
        /// </summary>
        private void PopupUpdatePosition()
        {
            if (search_pp.IsOpen)
            {
                typeof(Popup).GetMethod("UpdatePosition", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).Invoke(search_pp, null);
            }
        }

        /// <summary>
        /// Shows the suggestion popup only while the text box has keyboard focus.
        /// </summary>
        private void search_tb_IsKeyboardFocusedChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (search_tb.IsKeyboardFocused)
            {
                SimpleSearchShow = true;
            }
            else
            {
                SimpleSearchShow = false;
            }
        }

        /// <summary>
        /// Marks mouse presses inside the popup as handled so they stop bubbling to the elements
        /// around it.
        /// </summary>
        private void search_pp_MouseDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Runs the search-button path, which searches the current text box contents rather than
        /// the last successful text.
        /// </summary>
        private void retry_btn_Click(object sender, RoutedEventArgs e)
        {
            search_btn_Click(sender, e);
        }

        /// <summary>
        /// Forwards the static dependency-property callback to the page instance whose state
        /// changed.
        /// </summary>
        public static void VideoZoneStateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var me = d as VideoZonePage;
            if (me != null)
            {
                me.videozonestate_changed();
            }
        }
        /// <summary>
        /// Unknown hides both the video scroller and the error panel. Normal shows only the
        /// scroller. NetworkError and EmptySearch show the error panel with their own image and
        /// text, and only NetworkError shows the retry button.
        /// </summary>
        private void videozonestate_changed()
        {
            switch (VideoZoneState)
            {
                case NetworkAndSearchState.Unknown:
                    {
                        video_sv.Visibility = Visibility.Collapsed;
                        error_sp.Visibility = Visibility.Collapsed;
                        break;
                    }
                case NetworkAndSearchState.Normal:
                    {
                        video_sv.Visibility = Visibility.Visible;
                        error_sp.Visibility = Visibility.Collapsed;
                        break;
                    }
                case NetworkAndSearchState.NetworkError:
                    {
                        video_sv.Visibility = Visibility.Collapsed;
                        error_sp.Visibility = Visibility.Visible;
                        error_img.Visibility = Visibility.Visible;
                        // A new BitmapImage is loaded from the application's pack resources each
                        // time this state is entered.
                        error_img.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/network_error.png"));
                        error_tb.Visibility = Visibility.Visible;
                        error_tb.Text = (string)TryFindResource("ZonePage_VideoZonePage_NetworkError");
                        retry_btn.Visibility = Visibility.Visible;
                        break;
                    }
                case NetworkAndSearchState.EmptySearch:
                    {
                        video_sv.Visibility = Visibility.Collapsed;
                        error_sp.Visibility = Visibility.Visible;
                        error_img.Visibility = Visibility.Visible;
                        error_img.Source = new BitmapImage(new Uri("pack://application:,,,/Assets/empty_search.png"));
                        error_tb.Visibility = Visibility.Visible;
                        error_tb.Text = (string)TryFindResource("ZonePage_VideoZonePage_EmptySearch");
                        retry_btn.Visibility = Visibility.Collapsed;
                        break;
                    }
            }
        }

        /// <summary>
        /// Makes the video zone info grid on the main window visible. Nothing happens unless the
        /// application is an App and its main window is a MainWindow.
        /// </summary>
        private void video_zone_info_Click(object sender, RoutedEventArgs e)
        {
            App app = System.Windows.Application.Current as App;
            if (app != null)
            {
                MainWindow win = app.MainWindow as MainWindow;
                if (win != null)
                {
                    win.video_zone_info_gd.Visibility = Visibility.Visible;
                }
            }
        }
    }
}
