/*
 * Exposes the simple name of the entry assembly as the application name.
 */
namespace PackageAdvicesWpfLib.Helpers
{
    using System.Reflection;

    public class Utilities
    {
        public static string ApplicationName
        {
            get { return Assembly.GetEntryAssembly().GetName().Name; }
        }
    }
}
