/*
 * Read-only tab that shows a plain list of advices, with the approve command marked as hidden.
 */
using System.Collections.Generic;
using PackageAdvicesService.Entities;

namespace PackageAdvicesWpfLib.ViewModel
{
	public class ShowTableTipsViewModel : ItemViewModel
	{
		public List<Advice> Tips { get; set; }

		public bool IsReadOnly
		{
			get { return true; }
		}

		public bool ApproveAdviceCommandVisible
		{
			get { return false; }
		}
	}
}
