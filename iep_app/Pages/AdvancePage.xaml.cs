/*
 * Advanced settings page that shares the main window's data context, and whose buttons open the
 * time and busy-interval setting pages through the main window.
 */
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Pages
{
    /// <summary>
    /// AdvancePage.xaml 的交互逻辑
    /// </summary>
    public partial class AdvancePage : Page
    {
        public AdvancePage()
        {
            InitializeComponent();

            DataContext = Application.Current.MainWindow.DataContext;
            // The ambient light toggle is disabled when the interop layer reports that no sensor
            // is available.
            ambient_ToggleSwitch.IsEnabled = iep_interop_main.IepFunction.IsAmbientLightSensorAvailable();
        }

        private void time_setting_btn_click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)(Application.Current.MainWindow)).ShowTimeSettingPage();
        }

        private void busy_interval_setting_btn_click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)(Application.Current.MainWindow)).ShowBusyIntervalSettingPage();
        }
    }
}
