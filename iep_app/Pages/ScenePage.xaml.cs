/*
 * Shows the preset and custom scene buttons, tracks which scene is active, and animates the detail
 * panel for whichever button is checked. ActiveScene is bound two-way, through
 * ActiveSceneTypeConverter, to the ActiveScene and SceneType of the main window's DataContext.
 * Setting it here pushes the choice out, and changes from outside come back in through
 * ActiveSceneChangedCallback, which checks or unchecks the buttons. Clicking a button sets
 * ActiveScene and then applies the scene through iep_setting.SceneSelected on a thread-pool task.
 * Checking a button loads its stored values with GetScene off the UI thread and animates the three
 * displayed numbers toward them.
 */
using iep_app.Controls;
using iep_app.Utils;
using iep_app.Windows;
using iep_interop_main;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace iep_app.Pages
{
    public partial class ScenePage : Page
    {
        public IepInterOpSetting iep_setting;

        /// <summary>
        /// Holds the name and kind of the active scene. An empty scene name means no scene is
        /// active; type 0 is looked up in the preset panel and any other type in the custom panel.
        /// Every change runs ActiveSceneChangedCallback to resync the buttons.
        /// </summary>
        public static readonly DependencyProperty ActiveSceneProperty =
        DependencyProperty.Register(nameof(ActiveScene), typeof(ActiveSceneType), typeof(ScenePage), new FrameworkPropertyMetadata(
                new ActiveSceneType(),
                new PropertyChangedCallback(ActiveSceneChangedCallback)));

        /// <summary>
        /// These are the displayed colour temperature, brightness and contrast, defaulting to 5500,
        /// 80 and 50. SceneRadioButton_Checked uses the current values as each animation's From, so
        /// the numbers move from what is shown to the new scene's values.
        /// </summary>
        public static readonly DependencyProperty SceneColorTemperatureProperty =
        DependencyProperty.Register(nameof(SceneColorTemperature), typeof(int), typeof(ScenePage), new FrameworkPropertyMetadata(5500));

        public static readonly DependencyProperty SceneBrightnessProperty =
        DependencyProperty.Register(nameof(SceneBrightness), typeof(int), typeof(ScenePage), new FrameworkPropertyMetadata(80));

        public static readonly DependencyProperty SceneContrastProperty =
        DependencyProperty.Register(nameof(SceneContrast), typeof(int), typeof(ScenePage), new FrameworkPropertyMetadata(50));

        public ActiveSceneType ActiveScene
        {
            get { return (ActiveSceneType)GetValue(ActiveSceneProperty); }
            set { SetValue(ActiveSceneProperty, value); }
        }

        public int SceneColorTemperature
        {
            get { return (int)GetValue(SceneColorTemperatureProperty); }
            set { SetValue(SceneColorTemperatureProperty, value); }
        }

        public int SceneBrightness
        {
            get { return (int)GetValue(SceneBrightnessProperty); }
            set { SetValue(SceneBrightnessProperty, value); }
        }

        public int SceneContrast
        {
            get { return (int)GetValue(SceneContrastProperty); }
            set { SetValue(SceneContrastProperty, value); }
        }

        /// <summary>
        /// Takes iep_setting from the App, then builds the custom buttons, then binds ActiveScene.
        /// Binding last means the first value the binding delivers reaches buttons that already
        /// exist.
        /// </summary>
        public ScenePage()
        {
            App app = Application.Current as App;
            iep_setting = app.iep_setting;

            InitializeComponent();

            // A null list skips the loop and leaves the panel as declared in XAML.
            var custom_scenes = iep_setting.GetCustomScenes();
            if (custom_scenes != null)
            {
                foreach (var scene in custom_scenes)
                {
                    Controls.SceneRadioButton srbtn = new Controls.SceneRadioButton();
                    srbtn.SceneName = scene.name;
                    srbtn.Margin = new System.Windows.Thickness(5);
                    srbtn.GroupName = "SceneGroup";
                    srbtn.SceneRadioEditButtonClick += scene_edit_button_click;
                    srbtn.SceneRadioButtonClick += SceneRadioButton_Click;
                    srbtn.SceneRadioDeleteButtonClick += SceneRadioDeleteButton_Click;
                    srbtn.SceneRadioButtonChecked += SceneRadioButton_Checked;
                    // Inserting at Count - 1 keeps the panel's last child at the end, so every new
                    // scene button appears before it.
                    custom_wrap_pnl.Children.Insert(custom_wrap_pnl.Children.Count - 1, srbtn);
                    // The panel holds at most five children. Once four scene buttons sit before
                    // the last child, the add button is collapsed and the remaining stored scenes
                    // get no button; with six stored scenes, only the first four are shown.
                    if (custom_wrap_pnl.Children.Count >= 5)
                    {
                        add_button.Visibility = System.Windows.Visibility.Collapsed;
                        break;
                    }

                }
            }

            // The two-way MultiBinding uses ActiveSceneTypeConverter to combine the context's
            // ActiveScene and SceneType into one ActiveSceneType. A value set on this page goes
            // back through the converter to both source properties.
            MultiBinding binding = new MultiBinding();
            binding.Mode = BindingMode.TwoWay;
            Binding b1 = new Binding("ActiveScene");
            b1.Source = Application.Current.MainWindow.DataContext;
            b1.Mode = BindingMode.TwoWay;
            Binding b2 = new Binding("SceneType");
            b2.Source = Application.Current.MainWindow.DataContext;
            b2.Mode = BindingMode.TwoWay;
            binding.Bindings.Add(b1);
            binding.Bindings.Add(b2);
            binding.Converter = ActiveSceneTypeConverter.Instance;
            SetBinding(ActiveSceneProperty, binding);
        }

        /// <summary>
        /// Opens CustomSceneWindow in add mode on a fresh SceneContext. Unless the dialog returns
        /// false, it adds a button named after NewName, wired to the same four handlers the
        /// constructor uses. It then reloads the bottom-right balloon's scene list and awaits the
        /// BuryPointHttp report for this button.
        /// </summary>
        async private void add_button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow mwindow = Application.Current.MainWindow as MainWindow;
            if (mwindow == null)
            {
                return;
            }
            SceneContext scene_context = new SceneContext();
            CustomSceneWindow window = new CustomSceneWindow();
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = mwindow;
            window.DataContext = scene_context;
            window.IsPreset = false;
            window.IsAdd = true;
            window.IsActiveScene = false;
            bool? dialog_ret = window.ShowDialog();
            if (dialog_ret == false)
            {
                return;
            }
            Controls.SceneRadioButton scene_button = new Controls.SceneRadioButton();
            scene_button.SceneName = scene_context.NewName;
            scene_button.Margin = new System.Windows.Thickness(5);
            scene_button.GroupName = "SceneGroup";
            scene_button.SceneRadioEditButtonClick += scene_edit_button_click;
            scene_button.SceneRadioButtonClick += SceneRadioButton_Click;
            scene_button.SceneRadioDeleteButtonClick += SceneRadioDeleteButton_Click;
            scene_button.SceneRadioButtonChecked += SceneRadioButton_Checked;
            custom_wrap_pnl.Children.Insert(custom_wrap_pnl.Children.Count - 1, scene_button);

            // This is the same five-child limit as the constructor: adding the fourth custom
            // button hides the add button until a delete shows it again.
            if (custom_wrap_pnl.Children.Count >= 5)
            {
                add_button.Visibility = System.Windows.Visibility.Collapsed;
            }

            App app = Application.Current as App;
            if (app != null)
            {
                app.bottom_right_balloon.LoadSceneList();
            }

            await iep_app.Utils.BuryPointHttp.PostBuryPointReportForSceneAddButton();
        }

        /// <summary>
        /// Clears the active scene. The empty name makes ActiveSceneChangedCallback uncheck every
        /// button, and the two-way binding carries the cleared value to the main window context.
        /// </summary>
        async private void exit_btn_Click(object sender, RoutedEventArgs e)
        {
            ActiveSceneType active_scene = new ActiveSceneType();
            active_scene.scene = "";
            active_scene.type = 0;
            ActiveScene = active_scene;

            await iep_app.Utils.BuryPointHttp.PostBuryPointReportForSceneExitButton();
        }

        /// <summary>
        /// Edits the sender's scene. Any non-zero result from GetScene aborts before the dialog
        /// opens, and the window is told whether the scene is a preset and whether it is currently
        /// checked.
        /// </summary>
        private void scene_edit_button_click(object sender, RoutedEventArgs e)
        {
            MainWindow mwindow = Application.Current.MainWindow as MainWindow;
            if (mwindow == null)
            {
                return;
            }

            Controls.SceneRadioButton sbtn = sender as Controls.SceneRadioButton;
            if (sbtn == null)
            {
                return;
            }

            long color_temperature = 0;
            long brightness = 0;
            long contrast_ratio = 0;
            if (iep_setting.GetScene(sbtn.SceneName, ref color_temperature, ref brightness, ref contrast_ratio, sbtn.IsPreset) != 0)
            {
                return;
            }
            bool? is_active_scene = sbtn.IsChecked();
            SceneContext scene_context = new SceneContext();
            scene_context.SceneText = sbtn.SceneText;
            // Name keeps the old name and NewName starts equal to it, so a rename can be detected
            // afterwards by comparing the two.
            scene_context.Name = sbtn.SceneName;
            scene_context.NewName = sbtn.SceneName;
            scene_context.ColorTemperature = (int)color_temperature;
            scene_context.Brightness = (int)brightness;
            scene_context.ContrastRatio = (int)contrast_ratio;

            CustomSceneWindow window = new CustomSceneWindow();
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Owner = mwindow;
            window.DataContext = scene_context;
            window.IsPreset = sbtn.IsPreset;
            window.IsAdd = false;
            window.IsActiveScene = (is_active_scene == true);
            bool? dialog_ret = window.ShowDialog();
            if (dialog_ret == false)
            {
                return;
            }

            // The button takes the possibly new name. A renamed active scene is set again as
            // ActiveScene so the bound context carries the new name; any other confirmed edit only
            // sends the setting-update message.
            sbtn.SceneName = scene_context.NewName;
            if (is_active_scene == true && !scene_context.Name.Equals(scene_context.NewName))
            {
                ActiveSceneType scene = new ActiveSceneType();
                scene.scene = sbtn.SceneName;
                scene.type = sbtn.SceneText == String.Empty ? 1 : 0;
                ActiveScene = scene;
            }
            else
            {
                IepFunction.SendSettingUpdateMessage();
            }
        }

        /// <summary>
        /// Makes the clicked scene active and calls App.ExecuteIepProtect with true and the
        /// negation of the current eye-protect setting. It then cancels any main-page preview wait
        /// with no follow-up action and applies the scene.
        /// </summary>
        private void SceneRadioButton_Click(object sender, RoutedEventArgs e)
        {
            Controls.SceneRadioButton sbtn = sender as Controls.SceneRadioButton;
            if (sbtn == null)
            {
                return;
            }
            ActiveSceneType scene = new ActiveSceneType();
            scene.scene = sbtn.SceneName;
            // A button with empty SceneText gets type 1, so SceneSelected later receives false; a
            // button with SceneText gets type 0, so it receives true.
            scene.type = sbtn.SceneText == String.Empty ? 1 : 0;
            ActiveScene = scene;

            App app = Application.Current as App;
            if (app != null)
            {
                app.ExecuteIepProtect(true, !iep_setting.IsEnableEyeProtect());
            }

            MainWindow mwindow = Application.Current.MainWindow as MainWindow;
            MainPage main_page = mwindow?.main_page as MainPage;
            main_page?.WaitForPreviewCanceled(null);

            // The task is not awaited, so the handler returns before the scene is applied. The
            // lambda captures the local ActiveSceneType rather than the property, so later changes
            // to ActiveScene do not alter what is sent.
            Task.Run(() =>
            {
                iep_setting.SceneSelected(scene.scene, scene.type == 0);
            }
            );
        }

        /// <summary>
        /// Removes the sender's button. If that button is checked, ActiveScene is cleared first so
        /// the callback unchecks it and the bound context stops naming it. The panel's last child
        /// is then made visible, since the count is now below five, and the balloon's list is
        /// reloaded.
        /// </summary>
        private void SceneRadioDeleteButton_Click(object sender, RoutedEventArgs e)
        {
            Controls.SceneRadioButton sbtn = sender as Controls.SceneRadioButton;
            if (sbtn == null)
            {
                return;
            }
            bool? is_checked = sbtn.IsChecked();
            if (is_checked == true)
            {
                ActiveSceneType scene = new ActiveSceneType();
                scene.scene = "";
                scene.type = 0;
                ActiveScene = scene;
            }
            custom_wrap_pnl.Children.Remove(sbtn);
            custom_wrap_pnl.Children[custom_wrap_pnl.Children.Count - 1].Visibility = System.Windows.Visibility.Visible;

            App app = Application.Current as App;
            if (app != null)
            {
                app.bottom_right_balloon.LoadSceneList();
            }
        }

        /// <summary>
        /// Fills the detail panel for a newly checked button. If either storyboard is missing from
        /// resources, nothing happens.
        /// </summary>
        async private void SceneRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            Storyboard opacity_storyboard = (Storyboard)scene_detail_border.TryFindResource("scene_detail_sb");
            if (opacity_storyboard == null)
            {
                return;
            }
            Storyboard info_storyboard = (Storyboard)TryFindResource("scene_detail_info_sb");
            if (info_storyboard == null)
            {
                return;
            }
            Controls.SceneRadioButton button = (Controls.SceneRadioButton)sender;
            if (button == null)
            {
                return;
            }

            long color_temperature = 0;
            long brightness = 0;
            long contrast_ratio = 0;
            // Name and preset flag are copied on the UI thread before the task reads them. The
            // three ref locals are captured by the lambda, so the values it writes are visible
            // after the await.
            string scene_name = button.SceneName;
            bool is_preset = button.IsPreset;
            long err_code = await Task.Run(() =>
            {
                return iep_setting.GetScene(scene_name,
                        ref color_temperature,
                        ref brightness,
                        ref contrast_ratio,
                        is_preset);
            }
            );
            // A non-zero GetScene result leaves the panel and the animations unchanged.
            if (err_code != 0)
            {
                return;
            }

            // Each Int32Animation is matched by Name and gets From set to the value shown now and
            // To set to the stored value; with brightness shown as 80 and stored as 40, it
            // animates from 80 to 40. Timelines with other names keep their settings.
            foreach (var timeline in info_storyboard.Children)
            {
                Int32Animation animation = (Int32Animation)timeline;
                if (animation != null)
                {
                    switch (animation.Name)
                    {
                        case "color_temperature_animation":
                            animation.From = SceneColorTemperature;
                            animation.To = (int)color_temperature;
                            break;
                        case "brightness_animation":
                            animation.From = SceneBrightness;
                            animation.To = (int)brightness;
                            break;
                        case "constrast_animation":
                            animation.From = SceneContrast;
                            animation.To = (int)contrast_ratio;
                            break;
                    }
                }
            }

            // Shows SceneText, or the scene name when SceneText is empty.
            scene_text_tb.Text = button.SceneText == String.Empty ? button.SceneName : button.SceneText;

            opacity_storyboard.Begin(scene_detail_border);
            info_storyboard.Begin(this);
        }

        /// <summary>
        /// An empty scene name unchecks every checked button in both panels. Otherwise, type 0
        /// searches only the preset panel and any other type only the custom panel, checking a
        /// matching button that is currently unchecked. For example, scene "A" with type 1 leaves
        /// the preset panel untouched. Buttons whose check state is null are skipped.
        /// </summary>
        public static void ActiveSceneChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ScenePage scene_page = d as ScenePage;
            if (scene_page == null)
            {
                return;
            }
            ActiveSceneType active_scene = e.NewValue as ActiveSceneType;
            if (active_scene == null)
            {
                return;
            }

            if (active_scene.scene == "")
            {
                foreach (var element in scene_page.preset_wrap_pnl.Children)
                {
                    Controls.SceneRadioButton button = element as Controls.SceneRadioButton;
                    if (button != null)
                    {
                        bool? is_checked = button.IsChecked();
                        if (is_checked == true)
                        {
                            button.UnCheck();
                        }
                    }
                }
                foreach (var element in scene_page.custom_wrap_pnl.Children)
                {
                    Controls.SceneRadioButton button = element as Controls.SceneRadioButton;
                    if (button != null)
                    {
                        bool? is_checked = button.IsChecked();
                        if (is_checked == true)
                        {
                            button.UnCheck();
                        }
                    }
                }
            }
            else if (active_scene.type == 0)
            {
                foreach (var element in scene_page.preset_wrap_pnl.Children)
                {
                    Controls.SceneRadioButton button = element as Controls.SceneRadioButton;
                    if (button != null)
                    {
                        bool is_equal = button.IsSceneNameEqual(active_scene.scene);
                        bool? is_checked = button.IsChecked();
                        if (is_checked != null)
                        {
                            if (is_equal == true && is_checked.Value == false)
                            {
                                button.Check();
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (var element in scene_page.custom_wrap_pnl.Children)
                {
                    Controls.SceneRadioButton button = element as Controls.SceneRadioButton;
                    if (button != null)
                    {
                        bool is_equal = button.IsSceneNameEqual(active_scene.scene);
                        bool? is_checked = button.IsChecked();
                        if (is_checked != null)
                        {
                            if (is_equal == true && is_checked.Value == false)
                            {
                                button.Check();
                            }
                        }
                    }
                }
            }
        }
    }
}
