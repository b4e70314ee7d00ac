/*
 * Checks for a newer application version, shows its details, and runs a download whose progress
 * arrives through callbacks registered with IepFunctionUpdate. CheckForLatestVersion and the two
 * button handlers do their blocking calls on new threads and go back to the UI thread with
 * Dispatcher.Invoke before touching controls. The download callbacks are static, so they reach the
 * page through the static _this_update_page, which is set to the most recently constructed page.
 * The update and cancel handlers rely on version and url, which are filled only by a check that
 * finds an update. The downloading and checking flags stop a new check from starting while either
 * operation is under way.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Threading;
using iep_interop_main;

namespace iep_app.Pages {
    /// <summary>
    /// UpdatePage.xaml 的交互逻辑
    /// </summary>
    public partial class UpdatePage : Page {
        /// <summary>
        /// Starts at MinValue so the first call to CheckForLatestVersion is never held back by the
        /// three-minute cooldown.
        /// </summary>
        private DateTime last_check = DateTime.MinValue;
        /// <summary>
        /// Download address and version from the last check that found an update; both stay null
        /// until then, so the update button handler does nothing before a successful check.
        /// </summary>
        private string url;
        private string version;

        /// <summary>
        /// The checking flag is cleared only after the worker thread reports back, so one check
        /// cannot overlap another.
        /// </summary>
        private bool downloading;
        private bool checking;
        /// <summary>
        /// Records whether Init returned 0; while it is false, the update and cancel handlers retry
        /// Init with a fresh instance.
        /// </summary>
        private bool iep_update_init;
        /// <summary>
        /// Target of the static download callbacks; it holds the latest page instance, so callbacks
        /// update whichever page was constructed last.
        /// </summary>
        private static UpdatePage _this_update_page;
        private IepFunctionUpdate iep_function_update = new();

        public UpdatePage() {
            InitializeComponent();
            // Registers the five callbacks; a non-zero result leaves iep_update_init false, and
            // the retry is deferred to the first update or cancel click.
            if(iep_function_update.Init(
                OnDownloadStarted,
                OnDownloadProgress,
                OnDownloadCompleted,
                OnDownloadFailed,
                OnDownloadReStart) == 0) {
                iep_update_init = true;
            }
            _this_update_page = this;
        }
        /// <summary>
        /// Clears the static handle once the page is finalized, unless a newer page has already
        /// replaced it.
        /// </summary>
        ~UpdatePage() {
            Interlocked.CompareExchange(ref _this_update_page, null, this);
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            (Application.Current?.MainWindow as MainWindow)?.ShowAboutPage();
        }

        public void CheckForLatestVersion() {
            // A check or download already in progress makes repeat calls a no-op, without changing
            // any control.
            if(downloading || checking) return;
            // Calls within three minutes of the last check are throttled: with a check at minute
            // 0, a call at minute 2 only hides the download panel and leaves the previous result
            // on screen.
            if(last_check.AddMinutes(3) > DateTime.Now) {
                download_sp.Visibility = Visibility.Hidden;
                return;
            }
            // The timestamp is taken before the request, so a slow or empty check still starts the
            // cooldown.
            last_check = DateTime.Now;
            checking = true;
            check_lb.Content = TryFindResource("AboutPage_UpdatePage_Checking");
            check_pgb.Visibility = Visibility.Visible;
            update_grid.Visibility = Visibility.Collapsed;
            update_btn.Visibility = Visibility.Hidden;
            cancel_btn.Visibility = Visibility.Hidden;
            // The version query blocks, so it runs on its own thread, and every control change it
            // causes is sent back through the dispatcher.
            new Thread(() => {
                int platform = 1;
                // Sends the running assembly's version with the platform value; a null result is
                // treated as no newer version.
                var res = IepFunctionUpdate.CheckForUpdates(System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(), platform);
                if(res == null) {
                    Application.Current.Dispatcher.Invoke(() => {
                        check_lb.Content = TryFindResource("AboutPage_UpdatePage_Newest");
                        check_pgb.Visibility = Visibility.Collapsed;
                        checking = false;
                    });
                } else {
                    // Item1 is kept as the version and Item5 as the download url, while Items 2 to
                    // 4 are only displayed as size, time and description.
                    Application.Current.Dispatcher.Invoke(() => {
                        check_lb.Content = TryFindResource("AboutPage_UpdatePage_FindNew");
                        check_pgb.Visibility = Visibility.Collapsed;
                        update_grid.Visibility = Visibility.Visible;
                        version_lb.Content = res.Item1;
                        version = res.Item1;
                        size_lb.Content = res.Item2;
                        update_time_lb.Content = res.Item3;
                        url = res.Item5;
                        // The description goes into a new wrapping TextBlock, so long text wraps
                        // within the description area.
                        TextBlock t = new TextBlock();
                        t.FontSize = 16.0;
                        t.Foreground = TryFindResource("Theme.UpdatePage.Info.Label.Foreground") as SolidColorBrush;
                        t.TextWrapping = TextWrapping.Wrap;
                        t.Margin = new Thickness(25.0, 0.0, 25.0, 0.0);
                        t.Text = res.Item4;
                        description_sv.Content = t;
                        download_sp.Visibility = Visibility.Hidden;
                        update_btn.Visibility = Visibility.Visible;
                        cancel_btn.Visibility = Visibility.Collapsed;
                        checking = false;
                    });
                }
            }).Start();
        }

        private void update_btn_Click(object sender, RoutedEventArgs e) {
            if(url == null || version == null) return;
            if(iep_update_init == false) {
                iep_function_update = new();
                if(iep_function_update.Init(
                    OnDownloadStarted,
                    OnDownloadProgress,
                    OnDownloadCompleted,
                    OnDownloadFailed,
                    OnDownloadReStart) == 0) {
                    iep_update_init = true;
                }
            }
            // If the retried Init also failed, the click does nothing.
            if(iep_update_init == false) return;
            // Disabled while the worker runs so a second click cannot start a parallel download;
            // it is re-enabled whatever Start returns.
            update_btn.IsEnabled = false;
            new Thread(() => {
                // Removes any earlier package for this version before starting the download, in
                // that order, off the UI thread.
                iep_function_update.DeleteOldPack(version);
                int res = iep_function_update.Start(version, url);
                Application.Current.Dispatcher.Invoke(() => {
                    update_btn.IsEnabled = true;
                    // Only a 0 result enters the downloading state; the bar stays indeterminate
                    // until OnDownloadStarted switches it to percentages.
                    if(res == 0) {
                        downloading = true;
                        download_lb.Content = TryFindResource("AboutPage_UpdatePage_BeforeDownload");
                        download_pgb.IsIndeterminate = true;
                        download_pgb.Visibility = Visibility.Visible;
                        download_progress_lb.Visibility = Visibility.Hidden;
                        download_speed_lb.Visibility = Visibility.Hidden;
                        download_sp.Visibility = Visibility.Visible;
                        update_btn.Visibility = Visibility.Collapsed;
                        cancel_btn.Visibility = Visibility.Visible;
                    }
                });
            }).Start();
        }

        private void cancel_btn_Click(object sender, RoutedEventArgs e) {
            // Cancel needs only the version, not the url.
            if(version == null) return;
            if(iep_update_init == false) {
                iep_function_update = new();
                if(iep_function_update.Init(
                    OnDownloadStarted,
                    OnDownloadProgress,
                    OnDownloadCompleted,
                    OnDownloadFailed,
                    OnDownloadReStart) == 0) {
                    iep_update_init = true;
                }
            }
            if(iep_update_init == false) return;
            cancel_btn.IsEnabled = false;
            new Thread(() => {
                // Stop runs off the UI thread; on a 0 result the page returns to its pre-download
                // layout, so the update button can start again.
                int res = iep_function_update.Stop(version, true);
                Application.Current.Dispatcher.Invoke(() => {
                    cancel_btn.IsEnabled = true;
                    if(res == 0) {
                        downloading = false;
                        download_sp.Visibility = Visibility.Hidden;
                        update_btn.Visibility = Visibility.Visible;
                        cancel_btn.Visibility = Visibility.Collapsed;
                    }
                });
            }).Start();
        }

        /// <summary>
        /// Each callback marshals to the UI thread with Dispatcher.Invoke and skips the work when
        /// no page is registered.
        /// </summary>
        private static void OnDownloadStarted(string task) {
            Application.Current.Dispatcher.Invoke(() => {
                if(_this_update_page != null) {
                    _this_update_page.download_lb.Content = Application.Current.TryFindResource("AboutPage_UpdatePage_Downloading");
                    _this_update_page.download_pgb.IsIndeterminate = false;
                    _this_update_page.download_pgb.Value = 0.0;
                    _this_update_page.download_pgb.Visibility = Visibility.Visible;
                    _this_update_page.download_progress_lb.Content = "0%";
                    _this_update_page.download_progress_lb.Visibility = Visibility.Visible;
                    _this_update_page.download_speed_lb.Visibility = Visibility.Hidden;
                    _this_update_page.update_btn.Visibility = Visibility.Collapsed;
                    _this_update_page.cancel_btn.Visibility = Visibility.Visible;
                }
            });
        }
        /// <summary>
        /// progress is used directly as both the bar value and the percent text, so a value of 42
        /// shows 42%.
        /// </summary>
        private static void OnDownloadProgress(string task, long total_size, int progress, string speed, int level) {
            Application.Current.Dispatcher.Invoke(() => {
                if(_this_update_page != null) {
                    _this_update_page.download_pgb.Value = progress;
                    _this_update_page.download_progress_lb.Content = progress.ToString() + "%";
                    _this_update_page.download_speed_lb.Visibility = Visibility.Visible;
                    string target = " ";
                    object trm_bl;
                    // level picks the unit suffix: with speed "1.5" and level 2, the label becomes
                    // "1.5 " followed by the M resource text; a level outside 0 to 3, or a missing
                    // resource, leaves only the trailing space.
                    switch(level) {
                        case 0://B
                            trm_bl = Application.Current.TryFindResource("AboutPage_UpdatePage_Speed_B");
                            if(trm_bl != null) target += trm_bl.ToString();
                            break;
                        case 1://K
                            trm_bl = Application.Current.TryFindResource("AboutPage_UpdatePage_Speed_K");
                            if(trm_bl != null) target += trm_bl.ToString();
                            break;
                        case 2://M
                            trm_bl = Application.Current.TryFindResource("AboutPage_UpdatePage_Speed_M");
                            if(trm_bl != null) target += trm_bl.ToString();
                            break;
                        case 3://G
                            trm_bl = Application.Current.TryFindResource("AboutPage_UpdatePage_Speed_G");
                            if(trm_bl != null) target += trm_bl.ToString();
                            break;
                    }
                    _this_update_page.download_speed_lb.Content = speed + target;
                }
            });
        }
        /// <summary>
        /// Sets the bar to full regardless of the last progress value and clears downloading, so
        /// checks may run again.
        /// </summary>
        private static void OnDownloadCompleted(string task, string path) {
            Application.Current.Dispatcher.Invoke(() => {
                if(_this_update_page != null) {
                    _this_update_page.download_lb.Content = Application.Current.TryFindResource("AboutPage_UpdatePage_Downloaded");
                    _this_update_page.download_pgb.Value = 100.0;
                    _this_update_page.download_progress_lb.Content = "100%";
                    _this_update_page.download_speed_lb.Visibility = Visibility.Hidden;
                    _this_update_page.update_btn.Visibility = Visibility.Visible;
                    _this_update_page.cancel_btn.Visibility = Visibility.Collapsed;
                    _this_update_page.downloading = false;
                    ((Application.Current.MainWindow as MainWindow)?.main_page as MainPage)?.
                    WaitForPreviewCanceled(() => {
                        // The downloaded file is launched only after MainPage's
                        // WaitForPreviewCanceled calls back; if the main window is not a
                        // MainWindow or its main_page is not a MainPage, the chain stops and
                        // nothing is launched.
                        IepFunctionUpdate.ExecuteApp(path);
                    });
                }
            });
        }
        /// <summary>
        /// The error code is not shown; the bar and labels are hidden and the update button returns
        /// so the user can retry.
        /// </summary>
        private static void OnDownloadFailed(string task, int error) {
            Application.Current.Dispatcher.Invoke(() => {
                if(_this_update_page != null) {
                    _this_update_page.download_lb.Content = Application.Current.TryFindResource("AboutPage_UpdatePage_Download_Failed");
                    _this_update_page.download_pgb.Visibility = Visibility.Hidden;
                    _this_update_page.download_progress_lb.Visibility = Visibility.Hidden;
                    _this_update_page.download_speed_lb.Visibility = Visibility.Hidden;
                    _this_update_page.update_btn.Visibility = Visibility.Visible;
                    _this_update_page.cancel_btn.Visibility = Visibility.Collapsed;
                    _this_update_page.downloading = false;
                }
            });
        }
        /// <summary>
        /// A restart resets the progress display exactly as a fresh start does, so the bar drops
        /// back to 0%.
        /// </summary>
        private static void OnDownloadReStart(string task) {
            OnDownloadStarted(task);
        }
    }
}
