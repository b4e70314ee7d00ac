using System.Windows;
using System.Windows.Controls;

namespace iep_app.Pages
{
    /// <summary>
    /// MainHelpPage.xaml 的交互逻辑
    /// The help pane of the preview page; its buttons only ask the main window to switch pages.
    /// </summary>
    public partial class MainHelpPage : Page
    {
        public MainHelpPage()
        {
            InitializeComponent();
        }

        private void main_back_help_click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).ShowHelpPage();
        }

        private void main_close_help_click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)Application.Current.MainWindow).CloseHelpPage();
        }
    }
}
