/*
 * Hosts the entry buttons for three zone pages and keeps the left and right eye check results in
 * step with the application's shared context. The constructor creates each sub-page once, so
 * navigation always shows the same instance, and subscribes to the eye check page's two result
 * events. It then binds both result properties two-way to app.dyn_context through a converter, and
 * derives IsBothResultEmpty from the two results with a multi-binding. Each button handler
 * navigates through the main window first and then posts a report over HTTP.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using iep_app.Utils;
using System.Windows.Threading;

namespace iep_app.Pages
{
    /// <summary>
    /// ZonePage.xaml 的交互逻辑
    /// </summary>
    public partial class ZonePage : Page
    {
        /// <summary>
        /// 专区页面构造函数
        /// </summary>
        public ZonePage()
        {
            InitializeComponent();
            video_zone_page = new VideoZonePage();
            // Each sub-page is built once here, so it keeps its loaded data and state between
            // visits.
            wallpaper_zone_page = new WallPaperZonePage();
            eye_check_zone_page = new EyeCheckZonePage();
            
            eye_check_zone_page.LeftEyeCheckResultChanged += Eye_check_zone_page_LeftEyeCheckResultChanged;
            eye_check_zone_page.RightEyeCheckResultChanged += Eye_check_zone_page_RightEyeCheckResultChanged;

            // App.Current is cast to App to reach dyn_context, which is the source for both result
            // bindings.
            App app = App.Current as App;

            // Because the binding is TwoWay, results set by the eye check event handlers below are
            // written back into dyn_context, converted between the stored value and
            // EyeVisionValue.
            Binding b1 = new Binding("LeftEyeCheckResult")
            {
                Source = app.dyn_context,
                Mode = BindingMode.TwoWay,
                Converter = EyeCheckDecimalToEyeVisionValueConverter.Instance
            };
            SetBinding(LeftEyeCheckResultProperty, b1);

            Binding b2 = new Binding("RightEyeCheckResult")
            {
                Source = app.dyn_context,
                Mode = BindingMode.TwoWay,
                Converter = EyeCheckDecimalToEyeVisionValueConverter.Instance
            };
            SetBinding(RightEyeCheckResultProperty, b2);

            // Recomputed whenever either result property changes; EyeCheckResultConverter turns
            // the two values into the boolean.
            MultiBinding mb = new MultiBinding()
            {
                Mode = BindingMode.OneWay
            };
            Binding b3 = new Binding("LeftEyeCheckResult")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            Binding b4 = new Binding("RightEyeCheckResult")
            {
                Source = this,
                Mode = BindingMode.OneWay
            };
            mb.Bindings.Add(b3);
            mb.Bindings.Add(b4);
            mb.Converter = EyeCheckResultConverter.Instance;
            SetBinding(IsBothResultEmptyProperty, mb);
        }

        /// <summary>
        /// 是否两只眼睛检查结果都为空
        /// </summary>
        public bool IsBothResultEmpty
        {
            get => (bool)GetValue(IsBothResultEmptyProperty);
            set => SetValue(IsBothResultEmptyProperty, value);
        }

        /// <summary>
        /// The default is true, treating both results as empty until the multi-binding supplies a
        /// value.
        /// </summary>
        public static readonly DependencyProperty IsBothResultEmptyProperty =
            DependencyProperty.Register("IsBothResultEmpty", typeof(bool), typeof(ZonePage), new FrameworkPropertyMetadata(true));

        /// <summary>
        /// 左眼检查结果
        /// </summary>
        public EyeVisionValue LeftEyeCheckResult
        {
            get => (EyeVisionValue)GetValue(LeftEyeCheckResultProperty);
            set => SetValue(LeftEyeCheckResultProperty, value);
        }

        public static readonly DependencyProperty LeftEyeCheckResultProperty =
            DependencyProperty.Register("LeftEyeCheckResult", typeof(EyeVisionValue), typeof(ZonePage), new FrameworkPropertyMetadata(new EyeVisionValue()));

        /// <summary>
        /// 右眼检查结果
        /// </summary>
        public EyeVisionValue RightEyeCheckResult
        {
            get => (EyeVisionValue)GetValue(RightEyeCheckResultProperty);
            set => SetValue(RightEyeCheckResultProperty, value);
        }

        public static readonly DependencyProperty RightEyeCheckResultProperty =
            DependencyProperty.Register("RightEyeCheckResult", typeof(EyeVisionValue), typeof(ZonePage), new FrameworkPropertyMetadata(new EyeVisionValue()));

        /// <summary>
        /// 视频专区按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void video_zone_btn_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)App.Current.MainWindow).ShowZonePage(video_zone_page);
            // The report is posted after navigating, so a slow request does not delay showing the
            // page.
            await BuryPointHttp.PostBuryPointReportForVideoZonePageButton();
            return;
        }

        /// <summary>
        /// 壁纸专区按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void wallpaper_zone_btn_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)App.Current.MainWindow).ShowZonePage(wallpaper_zone_page);
            await BuryPointHttp.PostBuryPointReportForWallPaperZonePageButton();
            return;
        }

        /// <summary>
        /// 视力检查按钮点击
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void eye_check_zone_btn_Click(object sender, RoutedEventArgs e)
        {
            // The eye check page is seeded with the current results before it is shown.
            eye_check_zone_page.InitEyeCheckState(LeftEyeCheckResult, RightEyeCheckResult);
            ((MainWindow)App.Current.MainWindow).ShowZonePage(eye_check_zone_page);
            await BuryPointHttp.PostBuryPointReportForEyeCheckZonePageButton();
            return;
        }

        /// <summary>
        /// 左眼检查结果改变后执行的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Eye_check_zone_page_LeftEyeCheckResultChanged(object sender, RoutedEventArgs e)
        {
            EyeCheckZonePage eye_check_zone_page = (EyeCheckZonePage)sender;
            if (eye_check_zone_page != null)
            {
                // Setting this property sends the new value through the TwoWay binding into
                // dyn_context, which in turn updates IsBothResultEmpty.
                LeftEyeCheckResult = eye_check_zone_page.LeftEyeCheckResult;
            }
        }

        /// <summary>
        /// 右眼检查结果改变后执行的方法
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Eye_check_zone_page_RightEyeCheckResultChanged(object sender, RoutedEventArgs e)
        {
            EyeCheckZonePage eye_check_zone_page = (EyeCheckZonePage)sender;
            if (eye_check_zone_page != null)
            {
                // Same as the left eye: the value reaches dyn_context through the TwoWay binding.
                RightEyeCheckResult = eye_check_zone_page.RightEyeCheckResult;
            }
        }
        
        /// <summary>
        /// Typed as Page because these pages are only passed to ShowZonePage; the eye check page
        /// keeps its own type for its events and InitEyeCheckState.
        /// </summary>
        private Page video_zone_page;
        private Page wallpaper_zone_page;
        private EyeCheckZonePage eye_check_zone_page;
    }
}
