/*
 * Advice form that is the same as AddAdviceViewModel and adds no members of its own.
 */
namespace PackageAdvicesWpfLib.ViewModel
{
	public class EditAdviceViewModel : AddAdviceViewModel
	{
	}
}
