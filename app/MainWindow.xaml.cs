using System.Windows;
using System.Windows.Controls;
using PackageAdvicesWpfLib.ViewModel;

namespace PackageAdvicesViewer
{
    /// <summary>
    /// A table check box clicked by the user hands its item to the advice view model's checked or unchecked command.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }

        private void TableCheckBoxClick(object sender, RoutedEventArgs e)
        {
            var checkBox = (CheckBox)sender;
            var form = (AddAdviceViewModel)checkBox.Tag;
            var command = checkBox.IsChecked == true ? form.TableCheckBoxCheckedCommand : form.TableCheckBoxUncheckedCommand;
            command.Execute(checkBox.DataContext);
        }
    }
}
