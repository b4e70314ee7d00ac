/*
 * Forwards keyboard direction command execution and availability checks to static methods of
 * EyeCheckZonePage.
 */
using System;
using System.Windows.Input;

namespace iep_app.Pages {
	public class KeyBoardDirectionCommand : ICommand {
		public void Execute(object parameter) {
			EyeCheckZonePage.KeyBoardDirectionExecute(parameter);
		}

		public bool CanExecute(object parameter) {
			return EyeCheckZonePage.KeyBoardDirectionCanExecute(parameter);
		}

		public event EventHandler CanExecuteChanged;
	}
}
