/*
 * Backs a form for composing a table advice and sending it to the service. Subject, Description,
 * Link and SelectedRange read and write through to one Advice object, and each raises its own
 * change notification. Replacing that object through TableAdvice refreshes all four. Three
 * commands edit the list of chosen tables, and each edit re-raises the summary text. Submit sends
 * the table names with the advice, and when the service accepts it, removes this form's tab from
 * the shared collection.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using PackageAdvicesService.Entities;
using PackageAdvicesWpfLib.Commands;
using PackageAdvicesWpfLib.Controls;
using PackageAdvicesWpfLib.Helpers;
using PackageAdvicesWpfLib.PAServiceRef;
using System.Windows.Input;
using PackageAdvicesWpfLib.ViewModel.Commans;
using System.Globalization;

namespace PackageAdvicesWpfLib.ViewModel
{
	public class AddAdviceViewModel : ItemViewModel
	{
		private readonly GoogleUser currentUser;
		private readonly ObservableCollection<ItemViewModel> items;
		private readonly PAServiceClient paServiceClient;
		private readonly List<ComboItemWithCheck> msiTableItems = new List<ComboItemWithCheck>();
		private readonly List<ComboItemWithCheck> selectedMsiTables = new List<ComboItemWithCheck>();
		private Advice advice = new Advice();
		public AddAdviceViewModel(PAServiceClient paServiceClient, GoogleUser currentUser, ObservableCollection<ItemViewModel> items)
		{
			this.paServiceClient = paServiceClient;
			this.currentUser = currentUser;
			this.items = items;
		}

		/// <summary>
		/// Leaves the client, user and tab collection null, so subclasses that use it keep their
		/// own copies.
		/// </summary>
		protected AddAdviceViewModel()
		{
		}

		public List<ComboItemWithCheck> SelectedMsiTables
		{
			get { return selectedMsiTables; }
		}

		public virtual bool IsReadOnly
		{
			get { return false; }
		}

		public string SelectedRange
		{
			get
			{
				string strRange = string.Empty;
				if (advice != null)
				{
					// The invariant culture keeps the number free of locale-specific formatting.
					strRange = advice.Range.ToString(CultureInfo.InvariantCulture);
				}
				return strRange;
			}
			set
			{
				// Convert.ToInt32 turns null into 0 and throws FormatException on text that is not
				// a whole number, before any notification is raised.
				advice.Range = Convert.ToInt32(value);
				RaisePropertyChanged("SelectedRange");
			}
		}

		public string Subject
		{
			get { return advice.Subject; }
			set
			{
				advice.Subject = value;
				RaisePropertyChanged("Subject");
			}
		}

		public string Description
		{
			get { return advice.Description; }
			set
			{
				advice.Description = value;
				RaisePropertyChanged("Description");
			}
		}

		public string Link
		{
			get { return advice.Link; }
			set
			{
				advice.Link = value;
				RaisePropertyChanged("Link");
			}
		}

		public Advice TableAdvice
		{
			get { return advice; }
			set
			{
				// Raises the four wrapper property names rather than TableAdvice, so bindings to
				// those wrappers reread the new object.
				advice = value;
				RaisePropertyChanged("Subject");
				RaisePropertyChanged("Description");
				RaisePropertyChanged("Link");
				RaisePropertyChanged("SelectedRange");
			}
		}

		public List<MsiTable> MsiTables { get; set; }

		public List<ComboItemWithCheck> MsiTableItems
		{
			get
			{
				// Built on the first read that finds the list empty, so MsiTables must be set by
				// then. New entries start unchecked. An empty MsiTables leaves the list empty, so
				// the build is tried again on each read.
				if (!msiTableItems.Any())
					MsiTables.ForEach(tbl => msiTableItems.Add(new ComboItemWithCheck()
				                                                {
					                                            Name = tbl.Name
				                                           }));
				return msiTableItems;
			}
		}

		public string SelectedMsiTablesNames
		{
			get { return GetSelectedMsiTablesNames(); }
			// Writes are ignored, because the text always comes from the current selection.
			set
			{
			}
		}

		public bool CanExecuteTableSelectionChanged { get; set; }

		private ICommand tableSelectionChangedCommand;
		public ICommand TableSelectionChangedCommand
		{
			get
			{
				// The enabled flag is read only once, when the command is first built, so later
				// changes to CanExecuteTableSelectionChanged do not reach it.
				return tableSelectionChangedCommand ?? (tableSelectionChangedCommand = new CommandHandler(TableSelectionChangedCommandHandler, CanExecuteTableSelectionChanged));
			}
		}

		public bool CanExecuteTableCheckBoxChecked { get; set; }

		private ICommand tableCheckBoxCheckedCommand;
		public ICommand TableCheckBoxCheckedCommand
		{
			get
			{
				return tableCheckBoxCheckedCommand ?? (tableCheckBoxCheckedCommand = new CommandHandler(TableCheckBoxCheckedCommandHandler, CanExecuteTableCheckBoxChecked));
			}
		}

		public bool CanExecuteTableCheckBoxUnchecked { get; set; }

		private ICommand tableCheckBoxUncheckedCommand;
		public ICommand TableCheckBoxUncheckedCommand
		{
			get
			{
				return tableCheckBoxUncheckedCommand ?? (tableCheckBoxUncheckedCommand = new CommandHandler(TableCheckBoxUncheckedCommandHandler, CanExecuteTableCheckBoxUnchecked));
			}
		}

		private ICommand submitAdviceCommand;
		public ICommand SubmitAdviceCommand
		{
			get { return submitAdviceCommand ?? (submitAdviceCommand = new DelegateCommandNew(SubmitAdvice, CanSubmitAdvice)); }
		}

		private bool CanSubmitAdvice(object param)
		{
			// All three text fields must be non-empty, the range must be positive and at least one
			// table must be selected. For example, a Range of 0 keeps submit disabled.
			return !string.IsNullOrEmpty(TableAdvice.Subject) &&
				   !string.IsNullOrEmpty(TableAdvice.Link) &&
				   !string.IsNullOrEmpty(TableAdvice.Description) &&
				   TableAdvice.Range > 0 && selectedMsiTables.Any();
		}

		private void TableSelectionChangedCommandHandler(object parameter)
		{
			var selectedTablesList = parameter as System.Collections.IEnumerable;
			if (selectedTablesList != null)
			{
				// Replaces the whole selection. Cast throws InvalidCastException if any element is
				// not a ComboItemWithCheck.
				selectedMsiTables.Clear();
				var comboItemWithChecks = selectedTablesList.Cast<ComboItemWithCheck>().ToList();
				comboItemWithChecks.ForEach(table => selectedMsiTables.Add(table));
				RaisePropertyChanged("SelectedMsiTablesNames");
			}
		}

		private void TableCheckBoxCheckedCommandHandler(object parameter)
		{
			var msiTable = parameter as ComboItemWithCheck;
			if (msiTable != null)
			{
				// There is no duplicate check, so checking the same item twice adds it twice, and
				// one uncheck then removes only one copy.
				selectedMsiTables.Add(msiTable);
				RaisePropertyChanged("SelectedMsiTablesNames");
			}
		}

		private void TableCheckBoxUncheckedCommandHandler(object parameter)
		{
			var msiTable = parameter as ComboItemWithCheck;
			if (msiTable != null)
			{
				selectedMsiTables.Remove(msiTable);
				RaisePropertyChanged("SelectedMsiTablesNames");
			}
		}

		/// <summary>
		/// No tables gives an empty string, one table gives its name, and three tables give "3 msi
		/// table(s) selected".
		/// </summary>
		private string GetSelectedMsiTablesNames()
		{
			if (!selectedMsiTables.Any())
			{
				return String.Empty;
			}
			if (selectedMsiTables.Count == 1)
			{
				return selectedMsiTables[0].Name;
			}
			return string.Format("{0} msi table(s) selected", selectedMsiTables.Count);
		}

		private void SubmitAdvice(object param)
		{
			// The index is taken before the call. A value of -1 means this form is not in the tab
			// collection, so nothing is removed.
			var index = GetItemIndex(this);
			var tNames = new List<string>();
			SelectedMsiTables.ForEach(item => tNames.Add(item.Name));
			try
			{
				// Sends the names in selection order, with an empty application code and Google as
				// the account type. A false result or an exception ends in a message box and
				// leaves the tab open.
				if (!paServiceClient.SubmitTableAdvice(currentUser.AccessToken, currentUser.RefreshToken,
													   UserAccountType.Google, string.Empty, tNames, TableAdvice))
				{
					MessageBox.Show(Application.Current.MainWindow, "Advice was not added.", "Error");
					return;
				}
				// This is reached only when the service accepted the advice.
				if (index > -1)
				{
					items.RemoveAt(index);
				}
				MessageBox.Show(Application.Current.MainWindow, "Advice successfully added. It will be available after moderation.", "Info");
			}
			catch (Exception ex)
			{
				MessageBox.Show(Application.Current.MainWindow, ex.Message, "Error");
			}
		}

		private int GetItemIndex(ItemViewModel itemVm)
		{
			// None of the view model classes shown here override Equals, so this matches by
			// reference.
			return items.ToList().FindIndex(item => item.Equals(itemVm));
		}
	}
}
