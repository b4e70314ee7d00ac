/*
 * Offers a lighter scene selector with only text, a scene name and a radio group, and no image,
 * edit or delete actions. A click on its inner radio button becomes a bubbling
 * SimpleSceneRadioButtonClick with this control as the source. Check, UnCheck and IsChecked drive
 * and read that inner button directly, and IsSceneNameEqual lets a container find the entry whose
 * SceneName matches a given name.
 */
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Controls
{
    public partial class SimpleSceneRadioButton : System.Windows.Controls.UserControl
    {
        public static readonly DependencyProperty SceneTextProperty =
            DependencyProperty.Register("SceneText", typeof(string), typeof(SimpleSceneRadioButton),
                new FrameworkPropertyMetadata(string.Empty));
        public string SceneText
        {
            get { return (string)GetValue(SceneTextProperty); }
            set { SetValue(SceneTextProperty, value); }
        }

        /// <summary>
        /// Defaults to an empty string, so IsSceneNameEqual on a control whose name was never set
        /// matches only an empty argument.
        /// </summary>
        public static readonly DependencyProperty SceneNameProperty =
            DependencyProperty.Register("SceneName", typeof(string), typeof(SimpleSceneRadioButton),
                new FrameworkPropertyMetadata(string.Empty));
        public string SceneName
        {
            get { return (string)GetValue(SceneNameProperty); }
            set { SetValue(SceneNameProperty, value); }
        }

        public static readonly DependencyProperty GroupNameProperty =
            DependencyProperty.Register("GroupName", typeof(string), typeof(SimpleSceneRadioButton),
                new FrameworkPropertyMetadata(string.Empty));
        public string GroupName
        {
            get { return (string)GetValue(GroupNameProperty); }
            set { SetValue(GroupNameProperty, value); }
        }

        /// <summary>
        /// ボタンがクリックされたときに発火する。
        /// </summary>
        public static readonly RoutedEvent SimpleSceneRadioButtonClickEvent =
            EventManager.RegisterRoutedEvent("SimpleSceneRadioButtonClick", RoutingStrategy.Bubble,
                typeof(RoutedEventHandler), typeof(SimpleSceneRadioButton));

        /// <summary>
        /// ボタンがクリックされたときに発火するイベント。
        /// </summary>
        public event RoutedEventHandler SimpleSceneRadioButtonClick
        {
            add { AddHandler(SimpleSceneRadioButtonClickEvent, value); }
            remove { RemoveHandler(SimpleSceneRadioButtonClickEvent, value); }
        }

        public SimpleSceneRadioButton()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The inner click is not marked handled here, so ancestors receive both the original Click
        /// and this event.
        /// </summary>
        private void scene_rbtn_click(object sender, RoutedEventArgs e)
        {
            var eventArgs = new System.Windows.RoutedEventArgs(SimpleSceneRadioButtonClickEvent, this);
            this.RaiseEvent(eventArgs);
        }

        /// <summary>
        /// Changing IsChecked in code does not raise Click, so no SimpleSceneRadioButtonClick
        /// follows from UnCheck or Check.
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
        /// Ordinal, case-sensitive comparison; a null argument returns false.
        /// </summary>
        public bool IsSceneNameEqual(string scene_name)
        {
            return this.SceneName.Equals(scene_name);
        }
    }
}
