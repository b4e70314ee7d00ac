/*
 * Shows one scene as a radio button with optional image, edit and delete controls, and turns its
 * inner clicks and checks into routed events that bubble up with this control as the source. The
 * dependency properties carry the scene's label, identifying name, image, radio group and
 * visibility flags for XAML to bind. Deleting asks the application's settings object to remove the
 * scene named by SceneName and announces the deletion only when that call returns zero. On load,
 * IsPreset picks between a layout with an image above the text and a text-only one.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace iep_app.Controls
{
    public partial class SceneRadioButton : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Defaults to an empty string rather than null, so bindings that read it before a value is
        /// set get text they can display.
        /// </summary>
        public static readonly DependencyProperty SceneTextProperty =
            DependencyProperty.Register("SceneText", typeof(string), typeof(SceneRadioButton),
                new FrameworkPropertyMetadata(string.Empty));
        public string SceneText
        {
            get { return (string)GetValue(SceneTextProperty); }
            set { SetValue(SceneTextProperty, value); }
        }

        /// <summary>
        /// Identifies the scene to the settings object: DeleteScene receives it, and
        /// IsSceneNameEqual compares against it.
        /// </summary>
        public static readonly DependencyProperty SceneNameProperty =
            DependencyProperty.Register("SceneName", typeof(string), typeof(SceneRadioButton),
                new FrameworkPropertyMetadata(string.Empty));
        public string SceneName
        {
            get { return (string)GetValue(SceneNameProperty); }
            set { SetValue(SceneNameProperty, value); }
        }

        public static readonly DependencyProperty SceneImageProperty =
            DependencyProperty.Register("SceneImage", typeof(ImageSource), typeof(SceneRadioButton),
                new FrameworkPropertyMetadata(null));
        public ImageSource SceneImage
        {
            get { return (ImageSource)GetValue(SceneImageProperty); }
            set { SetValue(SceneImageProperty, value); }
        }

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName", typeof(string), typeof(SceneRadioButton),
                new FrameworkPropertyMetadata(string.Empty));
        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        /// <summary>
        /// Defaults to Visible, while ImageVisibility and ControlVisibility below both default to
        /// Collapsed until a value is set.
        /// </summary>
        public static readonly DependencyProperty DeleteVisibilityProperty =
            DependencyProperty.Register("DeleteVisibility", typeof(Visibility), typeof(SceneRadioButton),
                new FrameworkPropertyMetadata(Visibility.Visible));
        public Visibility DeleteVisibility
        {
            get { return (Visibility)GetValue(DeleteVisibilityProperty); }
            set { SetValue(DeleteVisibilityProperty, value); }
        }

        public static readonly DependencyProperty ImageVisibilityProperty =
            DependencyProperty.Register("ImageVisibility", typeof(Visibility), typeof(SceneRadioButton),
                new FrameworkPropertyMetadata(Visibility.Collapsed));
        public Visibility ImageVisibility
        {
            get { return (Visibility)GetValue(ImageVisibilityProperty); }
            set { SetValue(ImageVisibilityProperty, value); }
        }

        /// <summary>
        /// Only me_Loaded reads this, so changing it after the control has loaded leaves the layout
        /// unchanged until the next Loaded.
        /// </summary>
        public static readonly DependencyProperty IsPresetProperty =
            DependencyProperty.Register("IsPreset", typeof(bool), typeof(SceneRadioButton),
                new FrameworkPropertyMetadata(false));

        public bool IsPreset
        {
            get { return (bool)GetValue(IsPresetProperty); }
            set { SetValue(IsPresetProperty, value); }
        }

        /// <summary>
        /// ボタンがクリックされたときに発火する。
        /// </summary>
        public static readonly RoutedEvent SceneRadioButtonClickEvent =
            EventManager.RegisterRoutedEvent("SceneRadioButtonClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SceneRadioButton));

        /// <summary>
        /// ボタンがクリックされたときに発火するイベント。
        /// </summary>
        public event RoutedEventHandler SceneRadioButtonClick
        {
            add { AddHandler(SceneRadioButtonClickEvent, value); }
            remove { RemoveHandler(SceneRadioButtonClickEvent, value); }
        }

        /// <summary>
        /// 編集ボタンがクリックされたときに発火する。
        /// </summary>
        public static readonly RoutedEvent SceneRadioEditButtonClickEvent =
            EventManager.RegisterRoutedEvent("SceneRadioEditButtonClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SceneRadioButton));

        /// <summary>
        /// 編集ボタンがクリックされたときに発火するイベント。
        /// </summary>
        public event RoutedEventHandler SceneRadioEditButtonClick
        {
            add { AddHandler(SceneRadioEditButtonClickEvent, value); }
            remove { RemoveHandler(SceneRadioEditButtonClickEvent, value); }
        }

        /// <summary>
        /// 削除ボタンがクリックされたときに発火する。
        /// </summary>
        public static readonly RoutedEvent SceneRadioDeleteButtonClickEvent =
            EventManager.RegisterRoutedEvent("SceneRadioDeleteButtonClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SceneRadioButton));

        /// <summary>
        /// 削除ボタンがクリックされたときに発火するイベント。
        /// </summary>
        public event RoutedEventHandler SceneRadioDeleteButtonClick
        {
            add { AddHandler(SceneRadioDeleteButtonClickEvent, value); }
            remove { RemoveHandler(SceneRadioDeleteButtonClickEvent, value); }
        }


        /// <summary>
        /// ボタンがチェックされたときに発火する。
        /// </summary>
        public static readonly RoutedEvent SceneRadioButtonCheckedEvent =
    EventManager.RegisterRoutedEvent("SceneRadioButtonChecked", RoutingStrategy.Bubble,
        typeof(RoutedEventHandler), typeof(SceneRadioButton));

        /// <summary>
        /// ボタンがチェックされたときに発火するイベント。
        /// </summary>
        public event RoutedEventHandler SceneRadioButtonChecked
        {
            add { AddHandler(SceneRadioButtonCheckedEvent, value); }
            remove { RemoveHandler(SceneRadioButtonCheckedEvent, value); }
        }

        public static readonly DependencyProperty ControlVisibilityProperty =
            DependencyProperty.Register("ControlVisibility", typeof(Visibility), typeof(SceneRadioButton),
                new FrameworkPropertyMetadata(Visibility.Collapsed));

        public Visibility ControlVisibility
        {
            get { return (Visibility)GetValue(ControlVisibilityProperty); }
            set { SetValue(ControlVisibilityProperty, value); }
        }

        public SceneRadioButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs DeleteScene through the dispatcher and awaits it, so success is read only after the
        /// lambda has run; a failed delete raises no event, and the control stays as it was.
        /// </summary>
        async private void delete_button_Click(object sender, RoutedEventArgs e)
        {
            // If the running application is not an App, nothing is deleted and no event is raised.
            App app = System.Windows.Application.Current as App;
            if (app == null)
            {
                return;
            }

            bool success = false;
            await System.Windows.Application.Current.Dispatcher.InvokeAsync(() =>
            {
                // Zero from DeleteScene means success; any other value, such as 1 or -1, ends the
                // lambda with success still false.
                if (app.iep_setting.DeleteScene(this.SceneName) != 0)
                {
                    success = false;
                    return;
                }
                success = true;
            });

            if (!success)
            {
                return;
            }

            // The source is this control, so a handler higher up can read SceneName from e.Source
            // to know which scene was removed.
            var eventArgs = new System.Windows.RoutedEventArgs(SceneRadioDeleteButtonClickEvent, this);
                this.RaiseEvent(eventArgs);
        }

        /// <summary>
        /// A preset gives the image row all remaining height (one star) and pins the text to the
        /// top; any other scene shrinks the row to its content and centres the text. Loaded can
        /// fire again when the control re-enters the visual tree, and the layout is recomputed each
        /// time.
        /// </summary>
        private void me_Loaded(object sender, RoutedEventArgs e)
        {
            if (this.IsPreset == true)
            {
                image_row.Height = new GridLength(1, GridUnitType.Star);
                scene_tbk.VerticalAlignment = VerticalAlignment.Top;
                return;
            }
            image_row.Height = new GridLength(0, GridUnitType.Auto);
            scene_tbk.VerticalAlignment = VerticalAlignment.Center;
        }

        private void scene_rbtn_click(object sender, RoutedEventArgs e)
        {
            var eventArgs = new System.Windows.RoutedEventArgs(SceneRadioButtonClickEvent, this);
            this.RaiseEvent(eventArgs);
            // Marking the inner click handled stops the radio button's own Click from bubbling
            // further, so ancestors see only SceneRadioButtonClick.
            e.Handled = true;
        }

        /// <summary>
        /// Setting IsChecked in code raises the inner button's Unchecked or Checked but never
        /// Click, so SceneRadioButtonClick does not follow from UnCheck or Check.
        /// </summary>
        public void UnCheck()
        {
            this.scene_rbtn.IsChecked = false;
        }

        public void Check()
        {
            this.scene_rbtn.IsChecked = true;
        }

        /// <summary>
        /// Null means the inner button is in its indeterminate state.
        /// </summary>
        public bool? IsChecked()
        {
            return this.scene_rbtn.IsChecked;
        }

        /// <summary>
        /// Ordinal, case-sensitive comparison; a null argument gives false.
        /// </summary>
        public bool IsSceneNameEqual(string scene_name)
        {
            return this.SceneName.Equals(scene_name);
        }

        private void scene_rbtn_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Handling the double-click here keeps it from bubbling to ancestors.
            e.Handled = true;
        }

        /// <summary>
        /// Unlike scene_rbtn_click, the original click is not marked handled, so ancestors receive
        /// it as well as SceneRadioEditButtonClick.
        /// </summary>
        private void edit_button_Click(object sender, RoutedEventArgs e)
        {
            var eventArgs = new System.Windows.RoutedEventArgs(SceneRadioEditButtonClickEvent, this);
            this.RaiseEvent(eventArgs);
        }

        /// <summary>
        /// When attached to the inner button's Checked event, this fires after Check() as well as
        /// after a user click, so it is the event to watch for any change of selection.
        /// </summary>
        private void scene_rbtn_Checked(object sender, RoutedEventArgs e)
        {
            var eventArgs = new System.Windows.RoutedEventArgs(SceneRadioButtonCheckedEvent, this);
            this.RaiseEvent(eventArgs);
        }
    }
}
