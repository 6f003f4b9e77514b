/*
 * Raises PropertyChanged by name. The handler is copied to a local first, so a concurrent
 * unsubscribe cannot leave it null mid-call.
 */
namespace PackageAdvicesWpfLib.ViewModel
{
	using System.ComponentModel;

	public class ViewModelBase : INotifyPropertyChanged
	{
		public event PropertyChangedEventHandler PropertyChanged;

		protected virtual void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;

			if (handler != null)
			{
				handler(this, new PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
