/*
 * Advanced help page whose two buttons pass navigation to the main window: one goes back to the
 * general help page and the other closes help.
 */
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Pages
{
    /// <summary>
    /// AdvanceHelpPage.xaml 的交互逻辑
    /// </summary>
    public partial class AdvanceHelpPage : Page
    {
        public AdvanceHelpPage()
        {
            InitializeComponent();
        }

        private void advance_back_help_click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)(Application.Current.MainWindow)).ShowHelpPage();
        }

        private void advance_close_help_click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)(Application.Current.MainWindow)).CloseHelpPage();
        }
    }
}
