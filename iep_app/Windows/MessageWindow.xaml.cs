using System.Windows;

namespace iep_app.Windows
{
    /// <summary>
    /// Asks the user to confirm that eye protection is turned off and the screen restored.
    /// ShowDialog gives true on confirm and false on cancel or close.
    /// </summary>
    public partial class MessageWindow : Window
    {
        public MessageWindow()
        {
            InitializeComponent();
        }

        private void ok_btn_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
