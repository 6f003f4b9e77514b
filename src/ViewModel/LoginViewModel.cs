/*
 * Tab view model that only carries a login address string.
 */
namespace PackageAdvicesWpfLib.ViewModel
{
	public class LoginViewModel : ItemViewModel
	{
		public string LoginUrl { get; set; }
	}
}
