/*
 * Help page whose buttons hand navigation to the main window: one closes help, and the others
 * return from help to the main, setting or advance page through HelpBackXPage.
 */
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Pages
{
    /// <summary>
    /// Interaction logic for HelpPage.xaml
    /// </summary>
    public partial class HelpPage : Page
    {
        public HelpPage()
        {
            InitializeComponent();
        }

        private void help_close_help_click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).CloseHelpPage();
        }

        /// <summary>
        /// Each return button passes its own PageIndex value, so a new target needs only another
        /// handler with its value.
        /// </summary>
        private void help_back_mainpage_rbtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).HelpBackXPage(PageIndex.Main);
        }

        private void help_back_setting_rbtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).HelpBackXPage(PageIndex.Setting);
        }

        private void help_back_advance_rbtn_Click(object sender, RoutedEventArgs e)
        {
            (Application.Current.MainWindow as MainWindow).HelpBackXPage(PageIndex.Advance);
        }
    }
}
