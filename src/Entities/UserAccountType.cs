/*
 * Account kind sent with the tokens; Google is the only value.
 */
namespace PackageAdvicesService.Entities
{
    public enum UserAccountType
    {
        Google
    }
}
