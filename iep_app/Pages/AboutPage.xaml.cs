/*
 * Fills the about page from the main window's shared data context: it shows the running assembly's
 * version and an agreement address picked by install mode. Clicks open that address or ask the
 * main window for its update page.
 */
using System.Diagnostics;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace iep_app.Pages
{
    /// <summary>
    /// AboutPage.xaml 的交互逻辑
    /// </summary>
    public partial class AboutPage : Page
    {
        public AboutPage()
        {
            InitializeComponent();

            DataContext = Application.Current.MainWindow.DataContext;

            // 显示版本名称
            version_label.Content = Assembly.GetExecutingAssembly().GetName().Version.ToString();

            // The pre-install resource is the default, and it is swapped for the release resource
            // only when the interop setting reports a non-pre-install build.
            string file_uri = (string)TryFindResource("AboutPage_AgreementUri_PreInstall");
            if (!iep_interop_main.IepInterOpSetting.IsPreInstall())
            {
                file_uri = (string)TryFindResource("AboutPage_AgreementUri_Release");
            }

            agreement_uri_tb.Text = file_uri;
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            Process.Start(agreement_uri_tb.Text);
        }

        private void CheckUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            ((MainWindow)(Application.Current.MainWindow)).ShowUpdatePage();
        }
    }
}
