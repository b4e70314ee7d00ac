/*
 * Shows a paged grid of wallpaper buttons and a modal viewer for stepping through them one by one,
 * and sets a chosen wallpaper as the desktop image. complete_search fetches the total count and
 * then pages of page_size items over HTTP, and fills wallpaper_infos and the wallpaper_wp panel in
 * the same order, so a button's WallPaperIndex is also its child position. Loading the page,
 * scrolling to the bottom and the retry button each call complete_search in a different mode, and
 * a semaphore runs these calls one at a time. The CurrentWallPaperIndex property drives the
 * viewer: its change callback rebinds the image, toggles the arrow buttons and preloads nearby
 * wallpapers. WallPaperZoneState switches the page between the grid, the error view and the empty
 * view.
 */
using iep_app.Controls;
using iep_app.Utils;
using iep_app.Windows;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace iep_app.Pages
{
    /// <summary>
    /// 壁纸专区页面
    /// </summary>
    public partial class WallPaperZonePage : Page
    {
        /// <summary>
        /// 壁纸专区页面构造函数
        /// </summary>
        public WallPaperZonePage()
        {
            InitializeComponent();
            // Normal differs from the registered default Unknown, so the state callback runs here
            // once and shows the scroll view before any search has run.
            WallPaperZoneState = NetworkAndSearchState.Normal;
        }

        /// <summary>
        /// 当前显示的壁纸的索引
        /// </summary>
        public long CurrentWallPaperIndex
        {
            get { return (long)GetValue(CurrentWallPaperIndexProperty); }
            set { SetValue(CurrentWallPaperIndexProperty, value); }
        }

        /// <summary>
        /// The default of -1 means no wallpaper is selected. WPF raises the change callback only
        /// when the value actually changes, so reopening the viewer on the same index does not
        /// rebind or reload anything.
        /// </summary>
        public static readonly DependencyProperty CurrentWallPaperIndexProperty =
            DependencyProperty.Register("CurrentWallPaperIndex", typeof(long), typeof(WallPaperZonePage), new FrameworkPropertyMetadata(-1L, WallPaperIndexChangedCallback));

        /// <summary>
        /// 当前壁纸索引变化后执行的方法
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void WallPaperIndexChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WallPaperZonePage page = (WallPaperZonePage)d;
            // The arrow states are only updated while a viewer window exists; no window exists
            // before the first wallpaper button is clicked.
            if (page.wallpaper_window != null)
            {
                if (page.CurrentWallPaperIndex > 0)
                {
                    page.wallpaper_window.LeftButtonEnable = true;
                }
                else
                {
                    page.wallpaper_window.LeftButtonEnable = false;
                }

                // Right stays enabled on the last loaded item while more server pages remain,
                // because the right handler then scrolls the grid to its end to load the next
                // page. For example, with 64 items from 2 of 3 pages and the index at 63, the
                // button stays enabled.
                if (page.CurrentWallPaperIndex >= (page.wallpaper_infos.Count - 1) &&
                    page.last_page_number >= page.max_page_number)
                {
                    page.wallpaper_window.RightButtonEnable = false;
                }
                else
                {
                    page.wallpaper_window.RightButtonEnable = true;
                }
            }

            // The image binding and preloading only run for an index inside the loaded list.
            if (page.CurrentWallPaperIndex >= 0 && page.CurrentWallPaperIndex < page.wallpaper_infos.Count)
            {
                if (page.wallpaper_window != null)
                {
                    // The OneWay binding reads the selected item's WallpaperStream and turns it
                    // into an image source through the stream-to-image converter.
                    Binding b = new Binding("WallpaperStream")
                    {
                        Source = page.wallpaper_infos[(int)page.CurrentWallPaperIndex],
                        Converter = StreamToImageSourceConverter.Instance,
                        Mode = BindingMode.OneWay
                    };

                    page.wallpaper_window.SetBinding(WallPaperWindow.WallPaperSourceProperty, b);
                }

                // Loads the selected wallpaper and up to two on each side, clamped to the list
                // bounds. With 10 items, index 0 loads items 0 to 2 and index 5 loads items 3 to
                // 7.
                for (long i = Math.Max(0, page.CurrentWallPaperIndex - 2); i <= Math.Min(page.wallpaper_infos.Count - 1, page.CurrentWallPaperIndex + 2); ++i)
                {
                    page.wallpaper_infos[(int)i].LoadWallPaper();
                }
            }

            // The child position equals the list index because buttons are added in the same order
            // as wallpaper_infos, so this finds the current wallpaper's button and scrolls the
            // grid to it.
            WallPaperButton wallpaper_btn = (WallPaperButton)page.wallpaper_wp.Children[(int)page.CurrentWallPaperIndex];
            if (wallpaper_btn != null)
            {
                wallpaper_btn.BringIntoView();
            }
        }

        /// <summary>
        /// 壁纸专区状态
        /// </summary>
        internal NetworkAndSearchState WallPaperZoneState
        {
            get { return (NetworkAndSearchState)GetValue(WallPaperZoneStateProperty); }
            set { SetValue(WallPaperZoneStateProperty, value); }
        }

        /// <summary>
        /// The default is Unknown, which hides both the grid and the error panel until a state is
        /// set.
        /// </summary>
        internal static readonly DependencyProperty WallPaperZoneStateProperty =
            DependencyProperty.Register("WallPaperZoneState", typeof(NetworkAndSearchState), typeof(WallPaperZonePage), new FrameworkPropertyMetadata(NetworkAndSearchState.Unknown, WallPaperZoneStateChangedCallback));

        /// <summary>
        /// 按钮点击，显示专区页面
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current?.MainWindow as MainWindow)?.ShowZonePage();
        }

        /// <summary>
        /// 完成壁纸专区搜索的方法
        /// </summary>
        /// <param name="mode"></param>
        /// <returns>完成搜索的结果，成功/失败</returns>
        private async Task<bool> complete_search(SearchMode mode = SearchMode.Refresh)
        {
            try
            {
                // The semaphore lets only one search run at a time. The loaded handler and
                // repeated scroll events can call this method while an earlier call is still
                // awaiting HTTP, and the finally block releases the semaphore on every return
                // path.
                await complete_search_sema.WaitAsync();

                // After any successful search has recorded a time, Refresh does nothing, so the
                // page keeps its loaded list when shown again. Initialize, used by retry, skips
                // this check.
                if (mode == SearchMode.Refresh && wallpaper_infos != null && last_update_time != DateTime.MinValue)
                {
                    return true;
                }

                bool success = true;
                bool need_search = true;

                List<WallPaperInfo> new_wallpaper_info = null;
                
                // Add skips the count request and reuses the max_page_number set by the last
                // Refresh or Initialize.
                if (mode != SearchMode.Add)
                {
                    long? wallpaper_count = await WallPaperZoneHttp.GetWallPaperListCountWithHttp();
                    if (wallpaper_count == null)
                    {
                        WallPaperZoneState = NetworkAndSearchState.NetworkError;
                        success = false;
                        need_search = false;
                    }
                    else
                    {
                        // For example, 65 wallpapers with page_size 32 gives ceiling(2.03) = 3
                        // pages, while a count of 0 gives 0 pages and takes the empty branch
                        // below.
                        max_page_number = (long)Math.Ceiling((double)wallpaper_count.Value / page_size);
                        if (max_page_number < 1)
                        {
                            if (wallpaper_infos != null)
                            {
                                // Each wallpaper is stopped before the list is cleared.
                                foreach (WallPaperInfo wp in wallpaper_infos)
                                {
                                    wp.StopWallpaper();
                                }
                                wallpaper_infos.Clear();
                            }
                            else
                            {
                                wallpaper_infos = new List<WallPaperInfo>();
                            }

                            wallpaper_wp.Children.Clear();

                            last_page_number = 0;
                            WallPaperZoneState = NetworkAndSearchState.EmptySearch;
                            need_search = false;
                        }
                    }
                }
                
                // Refresh and Initialize always restart from page 1 and replace the list; Add asks
                // for the page after the last one loaded.
                long page_number = 1;
                if (mode == SearchMode.Add)
                {
                    page_number = last_page_number + 1;
                }
                
                // When Add has already loaded max_page_number pages, nothing is requested and
                // success stays true.
                if (need_search && page_number <= max_page_number)
                {
                    new_wallpaper_info = await WallPaperZoneHttp.GetWallPaperListWithHttp(page_size, page_number);
                    if (new_wallpaper_info == null)
                    {
                        WallPaperZoneState = NetworkAndSearchState.NetworkError;
                        success = false;
                    }
                    else
                    {
                        if (mode == SearchMode.Add)
                        {
                            if (wallpaper_infos == null) {
                                wallpaper_infos = new_wallpaper_info;
                            }
                            else
                            {
                                wallpaper_infos.AddRange(new_wallpaper_info);
                            }
                        } 
                        else
                        {
                            // In a replace, the old wallpapers are stopped and the old buttons
                            // removed before the new page's buttons are built.
                            if (wallpaper_infos != null)
                            {
                                foreach (WallPaperInfo wp in wallpaper_infos)
                                {
                                    wp.StopWallpaper();
                                }
                                wallpaper_infos.Clear();
                            }
                            wallpaper_infos = new_wallpaper_info;
                            wallpaper_wp.Children.Clear();
                        }
                        
                        // Recorded only after a page arrives, so a failed Add request asks for the
                        // same page again next time.
                        last_page_number = page_number;

                        foreach (WallPaperInfo wp in new_wallpaper_info)
                        {
                            WallPaperButton wallpaper_btn = new WallPaperButton();
                            wallpaper_btn.WallPaperId = wp.id;
                            // IndexOf runs after the new items have been appended, so in Add mode
                            // the indexes carry on after the existing items; for example, the
                            // first item of page 2 gets 32.
                            wallpaper_btn.WallPaperIndex = wallpaper_infos.IndexOf(wp);
                            wallpaper_btn.CoverAddress = wp.cover_address;
                            wallpaper_btn.WallPaperTitle = wp.title;
                            wallpaper_btn.WallPaperHot = wp.hot;
                            wallpaper_btn.WallPaperButtonClick += Wallpaper_button_WallPaperButtonClick;
                            wallpaper_btn.WallPaperApplyButtonClick += Wallpaper_button_WallPaperApplyButtonClick;
                            wallpaper_btn.ButtonSize = WallPaperButtonSize.Large;

                            wallpaper_wp.Children.Add(wallpaper_btn);
                        }

                        // An empty page leaves the state as it was.
                        if (new_wallpaper_info.Count != 0)
                        {
                            WallPaperZoneState = NetworkAndSearchState.Normal;
                        }
                    }
                }

                if (success)
                {
                    // The time is stored only on success, so after a network error the next
                    // Refresh fetches again instead of returning early.
                    last_update_time = DateTime.Now;
                }

                return success;
            }
            finally
            {
                complete_search_sema.Release();
            }
        }

        /// <summary>
        /// 壁纸专区状态变化后执行的方法
        /// </summary>
        /// <param name="d"></param>
        /// <param name="e"></param>
        public static void WallPaperZoneStateChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            WallPaperZonePage page = (WallPaperZonePage)d;
            if (page != null)
            {
                page.wallpaperzonestate_changed();
            }
        }

        /// <summary>
        /// 刷新ui设计，用于响应壁纸专区状态的变化
        /// </summary>
        private void wallpaperzonestate_changed()
        {
            // Unknown hides both panels. NetworkError and EmptySearch share the error panel but
            // show a different image and text, and only NetworkError shows the retry button.
            switch (WallPaperZoneState)
            {
                case NetworkAndSearchState.Unknown:
                    wallpaper_sv.Visibility = Visibility.Collapsed;
                    error_sp.Visibility = Visibility.Collapsed;
                    break;
                case NetworkAndSearchState.Normal:
                    wallpaper_sv.Visibility = Visibility.Visible;
                    error_sp.Visibility = Visibility.Collapsed;
                    break;
                case NetworkAndSearchState.NetworkError:
                    wallpaper_sv.Visibility = Visibility.Collapsed;

                    error_sp.Visibility = Visibility.Visible;

                    error_img.Visibility = Visibility.Visible;
                    error_img.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Assets/network_error.png", System.UriKind.Absolute));

                    error_tb.Visibility = Visibility.Visible;
                    error_tb.Text = (string)TryFindResource("ZonePage_VideoZonePage_NetworkError");

                    retry_btn.Visibility = Visibility.Visible;

                    break;
                case NetworkAndSearchState.EmptySearch:
                    wallpaper_sv.Visibility = Visibility.Collapsed;

                    error_sp.Visibility = Visibility.Visible;

                    error_img.Visibility = Visibility.Visible;
                    error_img.Source = new System.Windows.Media.Imaging.BitmapImage(new System.Uri("pack://application:,,,/Assets/empty_search.png", System.UriKind.Absolute));

                    error_tb.Visibility = Visibility.Visible;
                    error_tb.Text = (string)TryFindResource("ZonePage_VideoZonePage_EmptyList");
                    
                    retry_btn.Visibility = Visibility.Collapsed;

                    break;
                default: break;
            }
        }

        /// <summary>
        /// 当页面加载时执行的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void me_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs on every Loaded event; after the first successful search the Refresh check
            // makes later loads return at once.
            await complete_search(SearchMode.Refresh);
        }

        /// <summary>
        /// 页面滚动条滚动变化时执行的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void ScrollViewer_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            // Reaching the bottom of the scroll view loads the next page. The check also holds
            // when the content fits without scrolling, because both values are then zero.
            if (wallpaper_sv.VerticalOffset >= wallpaper_sv.ScrollableHeight)
            {
                await complete_search(SearchMode.Add);
            }
        }

        /// <summary>
        /// 壁纸信息列表
        /// </summary>
        private List<WallPaperInfo> wallpaper_infos;

        /// <summary>
        /// 上次更新壁纸的时间
        /// </summary>
        private DateTime last_update_time = DateTime.MinValue;

        /// <summary>
        /// 页面每页搜索的壁纸数量
        /// </summary>
        private const long page_size = 32;

        /// <summary>
        /// 最后搜索到的页码
        /// </summary>
        private long last_page_number = 0;

        /// <summary>
        /// 最大页码，为0则代表搜索为空
        /// </summary>
        private long max_page_number = 0;

        /// <summary>
        /// 防止出现threading错误
        /// </summary>
        private SemaphoreSlim complete_search_sema = new SemaphoreSlim(1, 1);

        /// <summary>
        /// 壁纸窗体
        /// </summary>
        private WallPaperWindow wallpaper_window = null;

        /// <summary>
        /// 壁纸按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wallpaper_button_WallPaperButtonClick(object sender, RoutedEventArgs e)
        {
            WallPaperButton wallpaper_btn = (WallPaperButton)sender;
            if (wallpaper_btn == null)
            {
                return;
            }

            // The window and its three event subscriptions are created only once, so later clicks
            // do not attach the handlers again.
            if (wallpaper_window == null)
            {
                wallpaper_window = new WallPaperWindow();
                wallpaper_window.Owner = App.Current.MainWindow;
                wallpaper_window.WallPaperLeftButtonClick += Wallpaper_window_WallPaperLeftButtonClick;
                wallpaper_window.WallPaperRightButtonClick += Wallpaper_window_WallPaperRightButtonClick;
                wallpaper_window.WallPaperApplyButtonClick += Wallpaper_window_WallPaperApplyButtonClick;
            }

            // The index is set before ShowDialog so the change callback binds the image and arrow
            // states first; ShowDialog then blocks until the viewer is closed.
            CurrentWallPaperIndex = wallpaper_btn.WallPaperIndex;
            wallpaper_window.ShowDialog();
        }

        /// <summary>
        /// 壁纸列表中的应用按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Wallpaper_button_WallPaperApplyButtonClick(object sender, RoutedEventArgs e)
        {
            WallPaperButton wallpaper_btn = (WallPaperButton)sender;
            if (wallpaper_btn == null)
            {
                return;
            }

            // Applies the wallpaper behind the clicked grid button, using the index stored on that
            // button.
            await ApplyButtonClick(wallpaper_btn.WallPaperIndex);
        }

        /// <summary>
        /// 壁纸窗口中的应用按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void Wallpaper_window_WallPaperApplyButtonClick(object sender, RoutedEventArgs e)
        {
            // The viewer shows its applied notice only when the apply reports success.
            if (await ApplyButtonClick(CurrentWallPaperIndex))
            {
                if (wallpaper_window != null)
                {
                    wallpaper_window.display_applied_info();
                }
            }
        }

        /// <summary>
        /// 壁纸窗口右按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wallpaper_window_WallPaperRightButtonClick(object sender, RoutedEventArgs e)
        {
            // On the last loaded item the index stays the same; scrolling the grid to its end
            // fires the scroll handler, which loads the next page.
            if (CurrentWallPaperIndex < wallpaper_infos.Count - 1)
            {
                ++CurrentWallPaperIndex;
                return;
            }
            wallpaper_sv.ScrollToEnd();
        }

        /// <summary>
        /// 壁纸窗口左按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Wallpaper_window_WallPaperLeftButtonClick(object sender, RoutedEventArgs e)
        {
            // The index never goes below 0.
            if (CurrentWallPaperIndex > 0)
            {
                --CurrentWallPaperIndex;
            }
        }

        /// <summary>
        /// 期望更换的桌面壁纸，主要用于多次点击应用按钮
        /// </summary>
        private long desktop_wallpaper_index = -1;

        /// <summary>
        /// 期望更换的桌面壁纸的索引的锁
        /// </summary>
        private static readonly object desktop_wallpaper_locker = new object();

        /// <summary>
        /// Native user32 call, run below with the saved image path; a return value of zero counts
        /// as failure.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", EntryPoint = "SystemParametersInfo")]
        public static extern int SystemParametersInfo(int uAction, int uParam, string lpvParam, int fuWinIni);

        /// <summary>
        /// 应用按钮点击的方法
        /// </summary>
        /// <param name="wallpaper_index"></param>
        /// <returns></returns>   
        private async Task<bool> ApplyButtonClick(long wallpaper_index)
        {
            // Records this request as the latest before the download, which may be slow.
            lock (desktop_wallpaper_locker)
            {
                desktop_wallpaper_index = wallpaper_index;
            }

            WallPaperInfo wallpaper_info = wallpaper_infos[(int)wallpaper_index];
            string wallpaper_address = wallpaper_info.wallpaper_address;

            bool success = true;

            string folder_path;
            string wallpaper_name;
            string pic_path;

            System.Drawing.Image img = null;

            // The download happens before the recency check, so a request superseded while
            // awaiting is detected below.
            img = await wallpaper_info.GetWallPaper();
            if (img == null)
            {
                success = false;
            }
            else
            {
                bool is_latest;
                lock (desktop_wallpaper_locker)
                {
                    // Compared after the await under the same lock, so only the most recently
                    // requested index goes on to save and set its image.
                    is_latest = desktop_wallpaper_index == wallpaper_index;
                }

                if (is_latest)
                {
                    // Files are saved in a subfolder of the user's Pictures folder, which is
                    // created if it is missing.
                    folder_path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                    folder_path += "\\fennotix_eyesafe\\pic";
                    if (!System.IO.Directory.Exists(folder_path))
                    {
                        System.IO.Directory.CreateDirectory(folder_path);
                    }
                    // The file name is the text after the last slash of the wallpaper address; for
                    // example, an address ending in /b/c.jpg gives c.jpg.
                    wallpaper_name = System.IO.Path.GetFileName(wallpaper_address.Substring(wallpaper_address.LastIndexOf('/') + 1));
                    pic_path = System.IO.Path.GetFullPath(System.IO.Path.Combine(folder_path, wallpaper_name));
                    // Saving is refused when the name is empty or when the resolved full path's
                    // directory is not exactly the target folder, compared case-insensitively.
                    // This rejects names that would resolve to a path outside that folder.
                    if (wallpaper_name.Length == 0 ||
                        !string.Equals(System.IO.Path.GetDirectoryName(pic_path), System.IO.Path.GetFullPath(folder_path), StringComparison.OrdinalIgnoreCase))
                    {
                        success = false;
                    }
                    else
                    {
                        img.Save(pic_path);

                        // The native call runs on a thread-pool thread so the UI thread is not
                        // blocked while it completes.
                        int ret = await Task.Run(() => SystemParametersInfo(0x0014, 0, pic_path, 0x3));

                        if (ret == 0)
                        {
                            success = false;
                        }
                    }
                }
            }

            if (success)
            {
                // The hot count is posted only when success is still true at this point.
                await WallPaperZoneHttp.PostWallPaperHotWithHttp(wallpaper_info.id);
            }

            return success;
        }

        /// <summary>
        /// 重试按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void retry_btn_Click(object sender, RoutedEventArgs e)
        {
            // Switching back to Normal hides the error panel and shows the grid before searching.
            // Initialize skips the Refresh shortcut, so the count and the first page are fetched
            // again.
            WallPaperZoneState = NetworkAndSearchState.Normal;

            await complete_search(SearchMode.Initialize);
        }
    }

}
