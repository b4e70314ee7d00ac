using System;
using System.Collections;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Pages
{
    /// <summary>
    /// HelpSearchPage.xaml 的交互逻辑
    /// Lists the help entries of App.help_resource whose text holds what the user types.
    /// </summary>
    public partial class HelpSearchPage : Page
    {
        public HelpSearchPage()
        {
            InitializeComponent();
            ShowMatches("");
        }

        private void search_tb_TextChanged(object sender, TextChangedEventArgs e)
        {
            ShowMatches(search_tb.Text);
        }

        /// <summary>
        /// Every entry matches an empty query. Matching ignores case; entries keep their key order.
        /// </summary>
        private void ShowMatches(string query)
        {
            result_sp.Children.Clear();
            ResourceDictionary help = (Application.Current as App)?.help_resource;
            if (help == null)
            {
                return;
            }
            var matches = help.Cast<DictionaryEntry>()
                .Where(entry => entry.Value is string text && text.IndexOf(query.Trim(), StringComparison.CurrentCultureIgnoreCase) >= 0)
                .OrderBy(entry => entry.Key.ToString(), StringComparer.Ordinal);
            foreach (DictionaryEntry entry in matches)
            {
                result_sp.Children.Add(new TextBlock { Text = (string)entry.Value, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 4, 0, 4) });
            }
            empty_tb.Visibility = result_sp.Children.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
