/*
 * Plain holder that pairs a table name with its checked state.
 */
namespace PackageAdvicesWpfLib.Controls
{
    public class ComboItemWithCheck
    {
        public bool IsChecked { get; set; }
        public string Name { get; set; }
    }
}
