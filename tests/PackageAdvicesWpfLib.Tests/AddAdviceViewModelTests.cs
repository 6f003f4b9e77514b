/*
 * Checks the add-advice form's table-selection summary and when its submit command becomes
 * available, running the commands directly as the main window's check boxes would. CreateForm
 * passes null as the first constructor argument, sets the three CanExecute flags to true and
 * offers two tables.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using PackageAdvicesService.Entities;
using PackageAdvicesWpfLib.Helpers;
using PackageAdvicesWpfLib.ViewModel;
using Xunit;

namespace PackageAdvicesWpfLib.Tests
{
    public class AddAdviceViewModelTests
    {
        private static AddAdviceViewModel CreateForm()
        {
            return new AddAdviceViewModel(null, new GoogleUser(), new ObservableCollection<ItemViewModel>())
            {
                CanExecuteTableSelectionChanged = true,
                CanExecuteTableCheckBoxChecked = true,
                CanExecuteTableCheckBoxUnchecked = true,
                MsiTables = new List<MsiTable> { new MsiTable { Name = "File" }, new MsiTable { Name = "Property" } }
            };
        }

        [Fact]
        public void CheckedTablesAreSummarised()
        {
            var form = CreateForm();
            var file = form.MsiTableItems[0];
            var property = form.MsiTableItems[1];
            // With nothing checked the summary is empty.
            Assert.Equal(string.Empty, form.SelectedMsiTablesNames);

            form.TableCheckBoxCheckedCommand.Execute(file);
            Assert.Equal("File", form.SelectedMsiTablesNames);
            form.TableCheckBoxCheckedCommand.Execute(property);
            // One checked table shows its own name; two collapse to a count, as File and Property
            // give "2 msi table(s) selected".
            Assert.Equal("2 msi table(s) selected", form.SelectedMsiTablesNames);
            form.TableCheckBoxUncheckedCommand.Execute(file);
            // Unchecking File leaves only Property, so the summary goes back to a single name.
            Assert.Equal("Property", form.SelectedMsiTablesNames);

            // The selection-changed command takes the item array and is expected to make
            // SelectedMsiTables equal to it, in the same order.
            form.TableSelectionChangedCommand.Execute(new[] { file, property });
            Assert.Equal(new[] { file, property }, form.SelectedMsiTables);
        }

        [Fact]
        public void SubmitNeedsEveryFieldAndATable()
        {
            var form = CreateForm();
            form.TableAdvice = new Advice { Subject = "Short keys", Link = "http://localhost/keys", Description = "Keep keys short." };
            form.SelectedRange = "100";
            // Subject, link, description and range are set, but no table is checked yet, so submit
            // must stay disabled.
            Assert.False(form.SubmitAdviceCommand.CanExecute(null));

            form.TableCheckBoxCheckedCommand.Execute(form.MsiTableItems[0]);
            Assert.True(form.SubmitAdviceCommand.CanExecute(null));

            // A range of "0" disables submit again, and so does an empty link below.
            form.SelectedRange = "0";
            Assert.False(form.SubmitAdviceCommand.CanExecute(null));
            form.SelectedRange = "100";
            form.TableAdvice.Link = string.Empty;
            Assert.False(form.SubmitAdviceCommand.CanExecute(null));
        }
    }
}
