/*
 * Carries three nullable screen values as dependency properties and moves two inner buttons
 * between a running state (preview disabled, stop visible and enabled) and a stopped state (stop
 * collapsed and disabled, preview enabled). Both events are bubbling routed events raised with
 * this control as the source, so a handler on an ancestor can reach the three values through
 * e.Source. In this class only stop_preview returns the buttons to the stopped state, and
 * stop_btn_Click calls it before raising its event.
 */
using System.Windows;
using System.Windows.Controls;

namespace iep_app.Controls
{
    /// <summary>
    /// Previews one set of screen values. A click raises PreviewButtonClick and shows the stop
    /// button; the stop button ends the preview and raises PreviewStopButtonClick. The page that
    /// runs the preview ends it from outside with stop_preview.
    /// </summary>
    public partial class PreviewButton : UserControl
    {
        /// <summary>
        /// The metadata default is null, so a listener must handle a value that was never bound or
        /// set.
        /// </summary>
        public int? PreviewColorTemperature
        {
            get => (int?)GetValue(PreviewColorTemperatureProperty);
            set => SetValue(PreviewColorTemperatureProperty, value);
        }

        public int? PreviewBrightness
        {
            get => (int?)GetValue(PreviewBrightnessProperty);
            set => SetValue(PreviewBrightnessProperty, value);
        }

        public int? PreviewContrast
        {
            get => (int?)GetValue(PreviewContrastProperty);
            set => SetValue(PreviewContrastProperty, value);
        }

        public static readonly DependencyProperty PreviewColorTemperatureProperty = DependencyProperty.
            Register("PreviewColorTemperature", typeof(int?), typeof(PreviewButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty PreviewBrightnessProperty = DependencyProperty.
            Register("PreviewBrightness", typeof(int?), typeof(PreviewButton), new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty PreviewContrastProperty = DependencyProperty.
            Register("PreviewContrast", typeof(int?), typeof(PreviewButton), new FrameworkPropertyMetadata(null));

        /// <summary>
        /// Bubble routing carries the event from this control up through its ancestors, so one
        /// handler on the page can serve many PreviewButtons.
        /// </summary>
        public static readonly RoutedEvent PreviewButtonClickEvent = EventManager.
            RegisterRoutedEvent("PreviewButtonClick", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(PreviewButton));

        public event RoutedEventHandler PreviewButtonClick
        {
            add => AddHandler(PreviewButtonClickEvent, value);
            remove => RemoveHandler(PreviewButtonClickEvent, value);
        }

        public static readonly RoutedEvent PreviewStopButtonClickEvent = EventManager.
            RegisterRoutedEvent("PreviewStopButtonClick", RoutingStrategy.Bubble,
            typeof(RoutedEventHandler), typeof(PreviewButton));

        public event RoutedEventHandler PreviewStopButtonClick
        {
            add => AddHandler(PreviewStopButtonClickEvent, value);
            remove => RemoveHandler(PreviewStopButtonClickEvent, value);
        }

        public PreviewButton()
        {
            InitializeComponent();
        }

        private void preview_btn_Click(object sender, RoutedEventArgs e)
        {
            // The preview button is disabled first, so a second click cannot raise another start
            // while a preview is running.
            preview_btn.IsEnabled = false;
            stop_btn.IsEnabled = true;
            stop_btn.Visibility = Visibility.Visible;
            this.RaiseEvent(new RoutedEventArgs(PreviewButtonClickEvent, this));
        }

        private void stop_btn_Click(object sender, RoutedEventArgs e)
        {
            // The buttons are reset before the event is raised, so a handler that reads or changes
            // them sees the stopped state.
            stop_preview();
            this.RaiseEvent(new RoutedEventArgs(PreviewStopButtonClickEvent, this));
        }

        /// <summary>
        /// Puts the buttons back without raising PreviewStopButtonClick.
        /// </summary>
        public void stop_preview()
        {
            // Calling this when no preview runs leaves the buttons as they are, so the page can
            // call it without checking first.
            stop_btn.IsEnabled = false;
            stop_btn.Visibility = Visibility.Collapsed;
            preview_btn.IsEnabled = true;
        }
    }
}
