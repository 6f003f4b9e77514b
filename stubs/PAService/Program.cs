// Starts the PA service stand-in (see PAService.cs) at the address in its App.config.
namespace PackageAdvicesService
{
    using System;
    using System.Configuration;
    using System.ServiceModel;
    using PackageAdvicesWpfLib.PAServiceRef;

    public static class Program
    {
        public static void Main()
        {
            var service = new PAService(Setting("MsiTables"), Setting("Moderators"));
            var address = ConfigurationManager.AppSettings["Address"];
            using (var host = new ServiceHost(service))
            {
                host.AddServiceEndpoint(typeof(IPAService), new NetTcpBinding(SecurityMode.None), address);
                host.Open();
                Console.WriteLine("PA service stand-in listening at {0}; press Enter to stop.", address);
                Console.ReadLine();
            }
        }

        private static string[] Setting(string name)
        {
            return ConfigurationManager.AppSettings[name].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        }
    }
}
