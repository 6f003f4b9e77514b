/*
 * Two rights the service reports for a user: Cancreate, Canedit.
 */
namespace PackageAdvicesService.Entities
{
    public class Permissions
    {
        public bool Cancreate { get; set; }
        public bool Canedit { get; set; }
    }
}
