/*
 * Drives a tray balloon hosted by a Hardcodet TaskbarIcon that shows text, an optional action
 * button, a countdown label and, when IsSceneShow is set, a horizontally scrolling row of scene
 * buttons. ActiveScene is two-way multi-bound to the app's dyn_context ActiveScene and SceneType,
 * and its change callback keeps the checked scene button in step. Clicking a scene button writes
 * ActiveScene back, tells iep_setting and closes the balloon. LoadSceneList builds the row from
 * iep_setting's sorted scenes at construction and again on each Loaded while IsSceneShow is true.
 */
using Hardcodet.Wpf.TaskbarNotification;
using iep_app.Pages;
using iep_app.Utils;
using iep_interop_main;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace iep_app.Controls
{
    /// <summary>
    /// BottomRightBalloon.xaml 的交互逻辑
    /// </summary>
    public partial class BottomRightBalloon : UserControl
    {
        public static readonly DependencyProperty BalloonTextProperty =
            DependencyProperty.Register("BalloonText", typeof(string), typeof(BottomRightBalloon),
            new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty ChangeButtonTextProperty =
            DependencyProperty.Register("ChangeButtonText", typeof(string), typeof(BottomRightBalloon),
            new FrameworkPropertyMetadata(string.Empty));
        public static readonly DependencyProperty ChangeButtonVisibilityProperty =
            DependencyProperty.Register("ChangeButtonVisibility", typeof(Visibility), typeof(BottomRightBalloon),
            new FrameworkPropertyMetadata(Visibility.Collapsed));
        public static readonly DependencyProperty IsSceneShowProperty =
            DependencyProperty.Register("IsSceneShow", typeof(bool), typeof(BottomRightBalloon),
            new FrameworkPropertyMetadata(false));
        /// <summary>
        /// Changes run ActiveSceneChangedCallback, which checks or unchecks buttons already in
        /// scene_list_sp, so it only affects buttons that LoadSceneList has built.
        /// </summary>
        public static readonly DependencyProperty ActiveSceneProperty =
            DependencyProperty.Register("ActiveScene", typeof(ActiveSceneType), typeof(BottomRightBalloon),
                new FrameworkPropertyMetadata(new ActiveSceneType(), new PropertyChangedCallback(ActiveSceneChangedCallback)));
        public static readonly DependencyProperty TimeOutProperty =
            DependencyProperty.Register("TimeOut", typeof(int), typeof(BottomRightBalloon),
            new FrameworkPropertyMetadata(0));

        /// <summary>
        /// These sizes are static and public, so every balloon instance shares them, and
        /// SetBalloonSize overwrites height for all of them.
        /// </summary>
        public static double width = 360;
        public static double height = 120;
        public static double big_height = 240;
        public static double small_height = 120;

        /// <summary>
        /// Runs once when the change button is clicked, then is cleared, so callers must set it
        /// again for each balloon that needs it.
        /// </summary>
        public Action button_action;

        /// <summary>
        /// Ticks every 100 ms once Loaded starts it; timeout_time marks when the countdown began.
        /// </summary>
        DispatcherTimer timeout_timer = new DispatcherTimer();
        DateTime timeout_time = DateTime.Now;
        private IepInterOpSetting iep_setting;

        public string BalloonText
        {
            get { return (string)GetValue(BalloonTextProperty); }
            set { SetValue(BalloonTextProperty, value); }
        }

        public string ChangeButtonText
        {
            get { return (string)GetValue(ChangeButtonTextProperty); }
            set { SetValue(ChangeButtonTextProperty, value); }
        }

        public Visibility ChangeButtonVisibility
        {
            get { return (Visibility)GetValue(ChangeButtonVisibilityProperty); }
            set { SetValue(ChangeButtonVisibilityProperty, value); }
        }

        public bool IsSceneShow
        {
            get { return (bool)GetValue(IsSceneShowProperty); }
            set { SetValue(IsSceneShowProperty, value); }
        }

        public ActiveSceneType ActiveScene
        {
            get { return (ActiveSceneType)GetValue(ActiveSceneProperty); }
            set { SetValue(ActiveSceneProperty, value); }
        }

        public int TimeOut
        {
            get { return (int)GetValue(TimeOutProperty); }
            set { SetValue(TimeOutProperty, value); }
        }

        public BottomRightBalloon()
        {
            InitializeComponent();
            // Assumes the running Application is App, because iep_setting and dyn_context are read
            // from it.
            App app = (Application.Current as App);
            iep_setting = app.iep_setting;
            // The converter joins dyn_context's ActiveScene and SceneType into one ActiveSceneType
            // and, being two-way, splits it back when scene_button_click assigns ActiveScene.
            MultiBinding active_scene_mb = new MultiBinding();
            active_scene_mb.Mode = BindingMode.TwoWay;
            Binding active_scene_binding = new Binding("ActiveScene")
            {
               Source = app.dyn_context,
               Mode = BindingMode.TwoWay,
            };
            Binding scene_type_binding = new Binding("SceneType")
            {
               Source = app.dyn_context,
               Mode = BindingMode.TwoWay,
            };
            active_scene_mb.Bindings.Add(active_scene_binding);
            active_scene_mb.Bindings.Add(scene_type_binding);
            active_scene_mb.Converter = ActiveSceneTypeConverter.Instance;
            this.SetBinding(ActiveSceneProperty, active_scene_mb);
            // Building the list here means ActiveScene is already bound, so the initially active
            // scene can be checked during the build.
            LoadSceneList();
            timeout_timer.Interval = TimeSpan.FromMilliseconds(100);
            timeout_timer.Tick += Timeout_timer_Tick;
        }

        /// <summary>
        /// Shows whole seconds left, rounded up. Example: TimeOut 5000 ms and 1.2 s elapsed leaves
        /// 3.8 s, shown as 4; once elapsed reaches TimeOut it shows 0 and stops the timer.
        /// </summary>
        private void Timeout_timer_Tick(object sender, EventArgs e)
        {
            // The resource is a format string taking the seconds as {0}; if it is missing, the
            // label is simply left unchanged.
            string form = (string)TryFindResource("TopBalloon_Unit_Second");
            TimeSpan now_time = DateTime.Now - timeout_time;
            TimeSpan time_span = TimeSpan.FromMilliseconds(TimeOut);
            if (now_time < time_span)
            {
                TimeSpan time_diff = time_span - now_time;
                if (form != null)
                {
                    timer_label.Content = string.Format(form, Math.Ceiling(time_diff.TotalSeconds));
                }
            }
            else
            {
                if (form != null)
                {
                    timer_label.Content = string.Format(form, 0);
                }
                timeout_timer.Stop();
            }
        }

        private void Label_MouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseBalloon();
        }

        /// <summary>
        /// Hovering keeps the balloon open by resetting the taskbar icon's close timer, and the
        /// countdown is hidden and stopped because it would no longer be accurate.
        /// </summary>
        private void Label_MouseEnter(object sender, MouseEventArgs e)
        {
            TaskbarIcon.GetParentTaskbarIcon(this).ResetBalloonCloseTimer();
            timer_label.Content = null;
            timeout_timer.Stop();
        }

        private void balloon_button_Click(object sender, RoutedEventArgs e)
        {
            CloseBalloon();
        }

        private void CloseBalloon()
        {
            TaskbarIcon.GetParentTaskbarIcon(this).CloseBalloon();
        }

        /// <summary>
        /// The balloon is closed before the action runs, and the action is cleared after it so that
        /// a later balloon does not repeat it.
        /// </summary>
        private void change_button_Click(object sender, RoutedEventArgs e)
        {
            CloseBalloon();
            if (button_action != null)
            {
                button_action();
            }
            button_action = null;
        }

        private void left_button_Click(object sender, RoutedEventArgs e)
        {
            scene_list_sv.LineLeft();
        }

        private void right_button_Click(object sender, RoutedEventArgs e)
        {
            scene_list_sv.LineRight();
        }

        /// <summary>
        /// Each load restarts the countdown from now, and the scene row is rebuilt only when
        /// IsSceneShow is true so the list and checked state are current.
        /// </summary>
        private void me_Loaded(object sender, RoutedEventArgs e)
        {
            timeout_time = DateTime.Now;
            timeout_timer.Start();
            if (IsSceneShow)
            {
                scene_grid.Visibility = Visibility.Visible;
                LoadSceneList();
            }
            else
            {
                scene_grid.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Writes the shared static height and then applies it to this instance: true gives 240,
        /// false gives 120.
        /// </summary>
        public void SetBalloonSize(bool use_big_balloon)
        {
            if (use_big_balloon)
            {
                height = BottomRightBalloon.big_height;
            }
            else
            {
                height = BottomRightBalloon.small_height;
            }
            this.Height = height;
        }

        /// <summary>
        /// The left button hides at offset 0. The right button shows while the child count exceeds
        /// offset plus viewport width; for example, 6 children, offset 2 and viewport 3 give 6 &gt;
        /// 5, so it stays visible.
        /// </summary>
        private void scene_list_sv_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (scene_list_sv.HorizontalOffset == 0)
            {
                left_button.Visibility = Visibility.Hidden;
            }
            else
            {
                left_button.Visibility = Visibility.Visible;
            }

            if (scene_list_sp.Children.Count > scene_list_sv.HorizontalOffset + scene_list_sv.ViewportWidth)
            {
                right_button.Visibility = Visibility.Visible;
            }
            else
            {
                right_button.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Marking the click handled stops it from bubbling from the scene area up to ancestor
        /// handlers.
        /// </summary>
        private void scene_grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// Type is 1 when the button has no SceneText, which LoadSceneList leaves empty for every
        /// scene that is not a known preset with preset_type 0; otherwise type is 0, and
        /// SceneSelected receives that as a bool.
        /// </summary>
        private void scene_button_click(object sender, RoutedEventArgs e)
        {
            if(!(sender is SimpleSceneRadioButton def_btn))
            {
                return;
            }
            ActiveSceneType selected_scene = new ActiveSceneType()
            {
                scene = def_btn.SceneName,
                type = def_btn.SceneText == String.Empty ? 1 : 0,
            };
            // Assigning through the two-way multi-binding pushes the choice back into dyn_context
            // as well as firing ActiveSceneChangedCallback.
            ActiveScene = selected_scene;
            iep_setting.SceneSelected(def_btn.SceneName, selected_scene.type == 0);
            CloseBalloon();
            App app = Application.Current as App;
            if (app != null)
            {
                // The second argument is the negation of iep_setting's current eye-protect flag,
                // read after SceneSelected has run.
                app.ExecuteIepProtect(true, !iep_setting.IsEnableEyeProtect());
            }
            MainWindow main_window = (Application.Current.MainWindow as MainWindow);
            // Both casts use as and ?., so if the main window or page is not of the expected type
            // the call is skipped.
            MainPage main_page = main_window?.main_page as MainPage;
            main_page?.WaitForPreviewCanceled(null);
        }

        public static void ActiveSceneChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BottomRightBalloon balloon = d as BottomRightBalloon;

            if (balloon == null)
            {
                return;
            }

            ActiveSceneType active_scene = e.NewValue as ActiveSceneType;
            if (active_scene == null)
            {
                return;
            }

            // An empty scene name means nothing is active, so every checked button is unchecked.
            if (active_scene.scene == "")
            {
                foreach (var ob in balloon.scene_list_sp.Children)
                {
                    if (ob is SimpleSceneRadioButton btn)
                    {
                        if (btn.IsChecked() == true)
                        {
                            btn.UnCheck();
                        }
                    }
                }
            }
            else
            {
                foreach (var ob in balloon.scene_list_sp.Children)
                {
                    if (ob is SimpleSceneRadioButton btn)
                    {
                        bool name_match = btn.IsSceneNameEqual(active_scene.scene);
                        // A type-0 scene matches only buttons with preset text and a type-1 scene
                        // matches only buttons without it, so a preset and a custom scene with the
                        // same name stay apart.
                        bool type_match = active_scene.type == 0 ? btn.SceneText != string.Empty : btn.SceneText == string.Empty;
                        bool is_match = name_match && type_match;
                        // Buttons reporting null are skipped, and a match is only checked, never
                        // unchecked, in this branch; buttons that do not match are not touched
                        // here.
                        if(btn.IsChecked() != null)
                        {
                            if (is_match && btn.IsChecked() == false)
                            {
                                btn.Check();
                            }
                        }
                    }
                }
            }
        }

        public void LoadSceneList()
        {
            // A null list leaves the existing row and buttons unchanged.
            List<Scene> scenes = iep_setting.GetSortedScenes();
            if (scenes == null)
            {
                return;
            }

            // The row is cleared and scrolled back to the start, so the left button is hidden
            // until the user scrolls.
            this.scene_list_sp.Children.Clear();
            scene_list_sv.ScrollToHome();
            left_button.Visibility = Visibility.Hidden;

            // Maps known preset scene names to localized display text; keys are fixed and
            // distinct, so Add cannot throw on a duplicate.
            Dictionary<string, string> preset_scene_dic = new Dictionary<string, string>();
            preset_scene_dic.Add("office_scene", (string)this.TryFindResource("ScenePage_OfficeScene"));
            preset_scene_dic.Add("study_scene", (string)this.TryFindResource("ScenePage_StudyScene"));
            preset_scene_dic.Add("game_scene", (string)this.TryFindResource("ScenePage_GameScene"));
            preset_scene_dic.Add("video_scene", (string)this.TryFindResource("ScenePage_VideoScene"));
            preset_scene_dic.Add("read_scene", (string)this.TryFindResource("ScenePage_ReadScene"));

            SortedSet<double> scene_width_set = new SortedSet<double>();
            
            SimpleSceneContext simple_scene_context = new SimpleSceneContext();
            foreach (Scene scene in scenes)
            {
                Size size = new Size();
                SimpleSceneRadioButton def_btn = new SimpleSceneRadioButton();
                def_btn.DataContext = simple_scene_context;
                def_btn.SceneName = scene.name;
                if(preset_scene_dic.ContainsKey(scene.name) && scene.preset_type == 0)
                {
                    def_btn.SceneText = preset_scene_dic[scene.name];
                    // Each button's text width is measured so that the widest one can choose a
                    // single button width for the whole row.
                    size = TextSize.GetTextSize(def_btn.SceneText, def_btn);
                }
                else
                {
                    size = TextSize.GetTextSize(def_btn.SceneName, def_btn);
                }
                def_btn.Margin = new Thickness(5);
                def_btn.GroupName = "SimpleSceneGroup";
                def_btn.SimpleSceneRadioButtonClick += scene_button_click;

                // Only the name is compared here, unlike the callback, which also compares the
                // type.
                if (def_btn.SceneName.Equals(ActiveScene.scene))
                {
                    def_btn.Check();
                }

                this.scene_list_sp.Children.Add(def_btn);

                scene_width_set.Add(size.Width);
            }

            int visible_count = 0;
            // The widest measured text sets a shared button width through the common
            // SimpleSceneContext. Up to 76 gives width 56 with 4 visible, up to 120 gives 78 with
            // 3, and anything wider gives 122 with 2; a widest text of 100, for example, gives 78
            // and 3.
            if (scene_width_set.Max <= 76)
            {
                simple_scene_context.ControlWidth = 56;
                scene_list_sv.Width = 264;
                visible_count = 4;
            }
            else if(scene_width_set.Max <= 120 && scene_width_set.Max > 76)
            {
                simple_scene_context.ControlWidth = 78;
                scene_list_sv.Width = 264;
                visible_count = 3;
            }
            else
            {
                simple_scene_context.ControlWidth = 122;
                scene_list_sv.Width = 264;
                visible_count = 2;
            }

            // With more buttons than fit, the right arrow starts visible; for example, 5 buttons
            // with 3 visible shows it.
            if(scene_list_sp.Children.Count <= visible_count)
            {
                right_button.Visibility = Visibility.Hidden;
            }
            else
            {
                right_button.Visibility = Visibility.Visible;
            }
        }        
    }
}
