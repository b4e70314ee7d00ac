/*
 * Two ICommand implementations for the UI: one hides the main window, and the other flips the main
 * window's theme between two names.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace iep_app
{
    public class HideToTrayCommand : ICommand
    {
        public void Execute(object parameter)
        {
            // Hide only makes the window invisible; it does not close it.
            Application.Current.MainWindow.Hide();
        }
        public bool CanExecute(object parameter)
        {
            // Always executable, and CanExecuteChanged is never raised, so bound controls stay
            // enabled.
            return true;
        }
        public event EventHandler CanExecuteChanged;
    }

    public class ThemeCommand : ICommand
    {
        public void Execute(object parameter)
        {
            var app = Application.Current as App;
            // Does nothing unless the current Application is App and its main window is
            // MainWindow.
            if(app != null)
            {
                var main_window = app.MainWindow as MainWindow;
                if (main_window != null)
                {
                    // Any value other than LightTheme, including null, switches to LightTheme.
                    if (main_window.CurrentTheme == "LightTheme")
                    {
                        main_window.CurrentTheme = "DarkTheme";
                    }
                    else
                    {
                        main_window.CurrentTheme = "LightTheme";
                    }
                }
            }
        }
        public bool CanExecute(object parameter)
        {
            return true;
        }
        public event EventHandler CanExecuteChanged;
    }
}
