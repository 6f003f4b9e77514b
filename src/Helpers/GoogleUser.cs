namespace PackageAdvicesWpfLib.Helpers
{
    using PackageAdvicesService.Entities;

    /// <summary>
    /// Read from the userinfo JSON by DataContractJsonSerializer; the tokens and permissions are set after.
    /// </summary>
    public class GoogleUser
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public Permissions UserPermissions { get; set; }
    }
}
