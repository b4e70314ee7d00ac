/*
 * Help page whose back and close buttons hand control to the main window's ShowHelpPage and
 * CloseHelpPage; it keeps no state of its own.
 */
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Pages
{
    /// <summary>
    /// SettingHelpPage.xaml 的交互逻辑
    /// </summary>
    public partial class SettingHelpPage : Page
    {
        public SettingHelpPage()
        {
            InitializeComponent();
        }

        private void setting_back_help_click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).ShowHelpPage();
        }

        private void setting_close_help_click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).CloseHelpPage();
        }
    }
}
