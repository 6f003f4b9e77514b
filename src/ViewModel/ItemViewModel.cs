/*
 * Base for tab view models that adds a tab title and a close-tab command on top of change
 * notification.
 */
using System.Windows.Input;
using PackageAdvicesWpfLib.Commands;
using System.Windows;

namespace PackageAdvicesWpfLib.ViewModel
{
	public class ItemViewModel : ViewModelBase
	{
		public string TabName { get; set; }
		
		private ICommand closeTabCommand;
		public ICommand CloseTabCommand
		{
			get { return closeTabCommand; }
		}
	}
}
