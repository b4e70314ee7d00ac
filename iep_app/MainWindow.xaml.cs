/*
 * Hosts the application's navigation frame and a side help frame, and swaps pages in and out when
 * a radio button is clicked or another part of the app calls a public Show method. Every page is
 * created once in the constructor and reused, so a page keeps its state between visits. Each Show
 * method forces a garbage collection, writes the shared DynamicContext, reads it back in Reading
 * state, and then sets the frame content. Top-level pages also set the checked radio button and
 * page_index, which later decides which help page the side frame shows. CurrentTheme is two-way
 * bound to the DynamicContext, and its change callback switches the application theme.
 */
using iep_app.Pages;
using iep_app.Utils;
using iep_interop_main;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Data;
using Microsoft.Win32;

namespace iep_app
{
    public partial class MainWindow : Window
    {
        /// <summary>
        /// These page instances are built once in the constructor and reused on every visit.
        /// main_page, scene_page, setting_page and update_page are public so other code can reach
        /// them.
        /// </summary>
        Page zone_page;
        public Page main_page;
        public Page scene_page;
        public Page setting_page;
        Page advance_page;
        Page about_page;
        Page help_page;
        Page main_help_page;
        Page setting_help_page;
        Page advance_help_page;
        Page time_setting_page;
        Page busy_interval_setting_page;
        Page help_search_page;
        public Page update_page;
        /// <summary>
        /// Holds the last top-level page shown, and help_rbtn_Click reads it to choose the help
        /// page. ShowZonePage(Page), ShowTimeSettingPage, ShowBusyIntervalSettingPage and
        /// ShowUpdatePage leave it unchanged, so help keeps following the page the user came from.
        /// </summary>
        PageIndex page_index;
        /// <summary>
        /// These three contexts are references taken from the App instance in the constructor, so
        /// this window and the rest of the app work on the same objects.
        /// </summary>
        public IepInterOpSetting iep_setting;
        internal DynamicContext dyn_context;
        internal StaticContext stc_context;
        /// <summary>
        /// Every change of CurrentTheme runs CurrentThemeChangedCallback, which selects the
        /// matching theme.
        /// </summary>
        public static readonly DependencyProperty CurrentThemeProperty =
            DependencyProperty.Register("CurrentTheme", typeof(string), typeof(MainWindow),
                new FrameworkPropertyMetadata(null,
                    new PropertyChangedCallback(CurrentThemeChangedCallback)));
        public string CurrentTheme
        {
            get { return (string)GetValue(CurrentThemeProperty); }
            set { SetValue(CurrentThemeProperty, value); }
        }
        public MainWindow()
        {
            App app = Application.Current as App;
            this.iep_setting = app.iep_setting;
            dyn_context = app.dyn_context;
            stc_context = app.stc_context;
            // The binding is set before InitializeComponent. It runs two-way against the App's
            // dyn_context.CurrentTheme and goes through StringToCurrentThemeConverter, so in both
            // directions the value is normalized to LightTheme or DarkTheme.
            Binding binding = new Binding("CurrentTheme");
            binding.Source = app.dyn_context;
            binding.Mode = BindingMode.TwoWay;
            binding.Converter = StringToCurrentThemeConverter.Instance;
            this.SetBinding(MainWindow.CurrentThemeProperty, binding);
            this.InitializeComponent();
            // When the App's main_window_is_hide flag is set, the window is hidden right after its
            // content is built.
            if((Application.Current as App).main_window_is_hide == true)
            {
                this.Hide();
            }
            // XAML bindings in the window resolve against the dynamic context. The zone page is
            // the start content, and page_index keeps the enum's default value until a Show method
            // or help search sets it.
            this.DataContext = dyn_context;
            zone_page = new ZonePage();
            main_page = new MainPage();
            scene_page = new ScenePage();
            setting_page = new SettingPage();
            advance_page = new AdvancePage();
            about_page = new AboutPage();
            help_page = new HelpPage();
            main_help_page = new MainHelpPage();
            setting_help_page = new SettingHelpPage();
            advance_help_page = new AdvanceHelpPage();
            time_setting_page = new TimeSettingPage();
            busy_interval_setting_page = new BusyIntervalSettingPage();
            help_search_page = new HelpSearchPage();
            update_page = new UpdatePage();
            this.page_frame.Content = zone_page;
        }
        /// <summary>
        /// The finalizer writes the dynamic context once more when the window object is collected.
        /// </summary>
        ~MainWindow()
        {
            dyn_context.WriteDynamicInfo();
        }
        /// <summary>
        /// Each radio-button handler switches the page synchronously and then awaits a
        /// BuryPointHttp report, so the new page is already displayed before the network call
        /// finishes.
        /// </summary>
        private async void zonepage_rbtn_Click(object sender, RoutedEventArgs e)
        {
            ShowZonePage();
            await BuryPointHttp.PostBuryPointReportForZonePageRadioButton();
        }
        private async void mainpage_rbtn_Click(object sender, RoutedEventArgs e)
        {
            ShowMainPage();
            await BuryPointHttp.PostBuryPointReportForPreviewPageRadioButton();
        }
        private async void scenepage_rbtn_Click(object sender, RoutedEventArgs e)
        {
            ShowScenePage();
            await BuryPointHttp.PostBuryPointReportForScenePageRadioButton();
        }
        private async void setting_rbtn_Click(object sender, RoutedEventArgs e)
        {
            ShowSettingPage();
            await BuryPointHttp.PostBuryPointReportForSettingPageRadioButton();
        }
        private async void advance_rbtn_Click(object sender, RoutedEventArgs e)
        {
            ShowAdvancePage();
            await BuryPointHttp.PostBuryPointReportForAdvancePageRadioButton();
        }
        private async void about_rbtn_Click(object sender, RoutedEventArgs e)
        {
            ShowAboutPage();
            await BuryPointHttp.PostBuryPointReportForAboutPageRadioButton();
        }
        /// <summary>
        /// Every Show method follows the same order: collect garbage, write dyn_context, read it
        /// back in Reading state, then change the frame. The write comes before the read, so the
        /// reload happens after the current values have been written out.
        /// </summary>
        public void ShowZonePage()
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            zonepage_rbtn.IsChecked = true;
            page_frame.Content = zone_page;
            page_index = PageIndex.Zone;
        }
        /// <summary>
        /// This overload shows any given page without touching the radio buttons or page_index.
        /// </summary>
        public void ShowZonePage(Page page)
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            page_frame.Content = page;
        }
        public void ShowMainPage()
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            mainpage_rbtn.IsChecked = true;
            page_frame.Content = main_page;
            (main_page as MainPage).UpDateMainPage();
            page_index = PageIndex.Main;
        }
        public void ShowScenePage()
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            scenepage_rbtn.IsChecked = true;
            page_frame.Content = scene_page;
            page_index = PageIndex.Scene;
        }
        public void ShowSettingPage()
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            setting_rbtn.IsChecked = true;
            page_frame.Content = setting_page;
            page_index = PageIndex.Setting;
        }
        public void ShowAdvancePage()
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            advance_rbtn.IsChecked = true;
            page_frame.Content = advance_page;
            page_index = PageIndex.Advance;
        }
        public void ShowBusyIntervalSettingPage()
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            page_frame.Content = busy_interval_setting_page;
        }
        public void ShowTimeSettingPage()
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            page_frame.Content = time_setting_page;
        }
        public void ShowAboutPage()
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            about_rbtn.IsChecked = true;
            page_frame.Content = about_page;
            page_index = PageIndex.About;
        }
        public void ShowUpdatePage()
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            (update_page as UpdatePage)?.CheckForLatestVersion();
            page_frame.Content = update_page;
        }
        /// <summary>
        /// Shows the About page and then raises Click on btn_help_open, as if the user had pressed
        /// the help button.
        /// </summary>
        public void ShowAboutAndHelpPage()
        {
            ShowAboutPage();
            CommandBinding_Executed_Help_Up(null, null);
        }

        /// <summary>
        /// Clicking the window while a TextBox has focus raises LostFocus on it and clears keyboard
        /// focus, so LostFocus listeners run before focus is gone. Focus on any other element is
        /// left as it is.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Keyboard.FocusedElement == null)
            {
                return;
            }
            if (Keyboard.FocusedElement is TextBox)
            {
                Keyboard.FocusedElement.RaiseEvent(new RoutedEventArgs(LostFocusEvent));
                Keyboard.ClearFocus();
            }
        }

        /// <summary>
        /// Help search has no radio button of its own, so all six navigation radio buttons are
        /// unchecked by hand before the page is shown.
        /// </summary>
        private async void help_search_rbtn_Click(object sender, RoutedEventArgs e)
        {
            System.GC.Collect();
            dyn_context.WriteDynamicInfo();
            dyn_context.ReadDynamicInfo(DynamicContextState.Reading);
            zonepage_rbtn.IsChecked = false;
            mainpage_rbtn.IsChecked = false;
            scenepage_rbtn.IsChecked = false;
            setting_rbtn.IsChecked = false;
            advance_rbtn.IsChecked = false;
            about_rbtn.IsChecked = false;
            page_frame.Content = help_search_page;
            page_index = PageIndex.HelpSearch;
            await BuryPointHttp.PostBuryPointReportForHelpPageButton();
        }

        /// <summary>
        /// Opening help widens the window by 250 units to fit the side frame, from 800 to 1050, and
        /// CloseHelpPage returns it to 800. Only Main, Setting and Advance have their own help
        /// pages. Every other index, including Zone, Scene, About and HelpSearch, gets the general
        /// help page.
        /// </summary>
        private void help_rbtn_Click(object sender, RoutedEventArgs e)
        {
            page_help_frame.Visibility = System.Windows.Visibility.Visible;
            this.Width = 800 + 250;
            switch (page_index)
            {
                case PageIndex.Main:
                    page_help_frame.Content = main_help_page;
                    break;
                case PageIndex.Setting:
                    page_help_frame.Content = setting_help_page;
                    break;
                case PageIndex.Advance:
                    page_help_frame.Content = advance_help_page;
                    break;
                default:
                    page_help_frame.Content = help_page;
                    break;
            }
        }
        /// <summary>
        /// Uses the same mapping as help_rbtn_Click, so the help frame can return to the help page
        /// for x without changing the frame's visibility or the window width.
        /// </summary>
        public void HelpBackXPage(PageIndex x)
        {
            switch (x)
            {
                case PageIndex.Main:
                    page_help_frame.Content = main_help_page;
                    break;
                case PageIndex.Setting:
                    page_help_frame.Content = setting_help_page;
                    break;
                case PageIndex.Advance:
                    page_help_frame.Content = advance_help_page;
                    break;
                default:
                    page_help_frame.Content = help_page;
                    break;
            }
        }
        public void ShowHelpPage()
        {
            page_help_frame.Content = help_page;
        }
        public void CloseHelpPage()
        {
            this.page_help_frame.Visibility = System.Windows.Visibility.Collapsed;
            this.Width = 800;
        }

        private void CommandBinding_Executed_Help_Up(object sender, ExecutedRoutedEventArgs e)
        {
            btn_help_open.RaiseEvent(new RoutedEventArgs(System.Windows.Controls.Primitives.ButtonBase.ClickEvent));
        }

        /// <summary>
        /// Reports every visibility change to iep_setting, including the Hide calls made by the
        /// constructor and by Window_Closing.
        /// </summary>
        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var window = (System.Windows.Window)sender;
            iep_setting.SetMainWindowVisible(window.IsVisible);
        }

        /// <summary>
        /// When the window is deactivated, whatever element has focus gets LostFocus and focus is
        /// cleared. This applies to any element, not only TextBoxes.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            if (Keyboard.FocusedElement == null)
            {
                return;
            }
            Keyboard.FocusedElement.RaiseEvent(new RoutedEventArgs(LostFocusEvent));
            Keyboard.ClearFocus();
        }

        /// <summary>
        /// Closing is always cancelled and the window is hidden instead, so the window and all its
        /// cached pages stay alive.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }

        private void video_zone_info_close_btn_Click(object sender, RoutedEventArgs e)
        {
            video_zone_info_gd.Visibility = System.Windows.Visibility.Collapsed;
        }
        /// <summary>
        /// The callback reads CurrentTheme from app.MainWindow, not from d, so it acts only when
        /// the application's MainWindow is a MainWindow. Any value other than "DarkTheme" selects
        /// LightTheme, and nothing happens if the App or its theme_manager is null.
        /// </summary>
        public static void CurrentThemeChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var app = Application.Current as App;
            if (app != null)
            {
                if (app.theme_manager != null)
                {
                    var window = app.MainWindow as MainWindow;
                    if (window != null)
                    {
                        if (window.CurrentTheme == "DarkTheme")
                        {
                            app.theme_manager.Select("DarkTheme");
                        }
                        else
                        {
                            app.theme_manager.Select("LightTheme");
                        }
                    }
                }
            }
        }
    }
}
