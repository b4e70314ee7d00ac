/*
 * Busy-interval settings page bound to the main window's data context, with a button that returns
 * to the advanced page.
 */
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Pages
{
    /// <summary>
    /// BusyIntervalSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class BusyIntervalSettingPage : Page
    {
        public BusyIntervalSettingPage()
        {
            InitializeComponent();

            DataContext = Application.Current.MainWindow.DataContext;
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Navigation is skipped when there is no application or its main window is not a
            // MainWindow.
            if (Application.Current?.MainWindow is MainWindow main_window)
            {
                main_window.ShowAdvancePage();
            }
        }
    }
}
