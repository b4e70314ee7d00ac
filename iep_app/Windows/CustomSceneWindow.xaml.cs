using System.Windows;
using iep_interop_main;

namespace iep_app.Windows
{
    /// <summary>
    /// Adds a custom scene or edits one (a preset keeps its name). The DataContext is the
    /// SceneContext to edit; on save the scene is written to the settings store, and ShowDialog
    /// gives true. Cancel or close gives false and stores nothing.
    /// </summary>
    public partial class CustomSceneWindow : Window
    {
        public bool IsPreset { get; set; }
        public bool IsAdd { get; set; }
        public bool IsActiveScene { get; set; }

        public CustomSceneWindow()
        {
            InitializeComponent();
            StaticContext sc = (Application.Current as App)?.stc_context;
            if (sc != null)
            {
                color_temperature_sld.Minimum = sc.min_color_temp;
                color_temperature_sld.Maximum = sc.max_color_temp;
            }
            Loaded += (sender, e) => name_tb.IsEnabled = !IsPreset;
        }

        private void save_btn_Click(object sender, RoutedEventArgs e)
        {
            SceneContext scene = DataContext as SceneContext;
            IepInterOpSetting iep_setting = (Application.Current as App)?.iep_setting;
            if (scene == null || iep_setting == null)
            {
                return;
            }
            scene.NewName = (scene.NewName ?? "").Trim();
            long result = IsAdd
                ? iep_setting.AddScene(scene.NewName, scene.ColorTemperature, scene.Brightness, scene.ContrastRatio)
                : iep_setting.ModifyScene(scene.Name, scene.NewName, scene.ColorTemperature, scene.Brightness, scene.ContrastRatio, IsPreset);
            // An empty or taken name is refused; the window stays open so it can be changed.
            if (result != 0)
            {
                error_tb.Visibility = Visibility.Visible;
                return;
            }
            DialogResult = true;
        }
    }
}
