/*
 * Code-behind for a page that takes the main window's data context, so its bindings see the same
 * shared state, and offers a button returning to the advanced page.
 */
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Pages {
    /// <summary>
    /// TimeSettingPage.xaml 的交互逻辑
    /// </summary>
    public partial class TimeSettingPage : Page {
        public TimeSettingPage() {
            InitializeComponent();
            this.DataContext = Application.Current.MainWindow.DataContext;
        }

        private void Button_Click(object sender, RoutedEventArgs e) {
            (Application.Current?.MainWindow as MainWindow)?.ShowAdvancePage();
        }
    }
}
