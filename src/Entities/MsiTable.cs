/*
 * Names one MSI table that advice can be filed against.
 */
namespace PackageAdvicesService.Entities
{
    public class MsiTable
    {
        public string Name { get; set; }
    }
}
