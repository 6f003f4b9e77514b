/*
 * ICommand that passes the command parameter to a given action and reports an enabled state that
 * is fixed once at construction.
 */
namespace PackageAdvicesWpfLib.ViewModel.Commans
{
	using System;
	using System.Windows.Input;

	public class CommandHandler : ICommand
	{
		private Action<object> action;
		private bool canExecute;
		public CommandHandler(Action<object> action, bool canExecute)
		{
			this.action = action;
			this.canExecute = canExecute;
		}

		public void Execute(object parameter)
		{
			action(parameter);
		}

		public bool CanExecute(object parameter)
		{
			return canExecute;
		}

		public event EventHandler CanExecuteChanged;
	}
}
