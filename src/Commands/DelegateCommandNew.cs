/*
 * Adapts an execute action and a can-execute predicate to WPF's ICommand, handing each the
 * binding's command parameter unchanged. Handlers added to CanExecuteChanged are kept on
 * CommandManager, not in this object, so they fire on WPF's global requery rather than on anything
 * this command raises.
 */
namespace PackageAdvicesWpfLib.Commands
{
	using System;
	using System.Windows.Input;

	/// <summary>
	/// CanExecute asks the predicate each time; WPF requeries it through CommandManager.RequerySuggested.
	/// </summary>
	public class DelegateCommandNew : ICommand
	{
		private readonly Action<object> execute;
		private readonly Predicate<object> canExecute;
		public DelegateCommandNew(Action<object> execute, Predicate<object> canExecute)
		{
			this.execute = execute;
			this.canExecute = canExecute;
		}

		public void Execute(object parameter)
		{
			execute(parameter);
		}

		public bool CanExecute(object parameter)
		{
			return canExecute(parameter);
		}

		public event EventHandler CanExecuteChanged
		{
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
		}
	}
}
