/*
 * Runs TopShelfHost as a Windows service through Topshelf. The service name, display name and
 * description come from appSettings when set to a non-empty value, and from the built-in constants
 * otherwise. Topshelf builds one TopShelfHost and calls its Start when the service starts and Stop
 * when it stops. The service runs as LocalSystem and is installed to start manually.
 */
using System.Configuration;
using Topshelf;

namespace SydaDor.GAIA.Service.SMSMessager.TopShelf
{
    public class Program
    {
        private const string SERVICE_NAME = "SydaDorGAIAServiceSMS";
        private const string DISPLAY_NAME = "SydaDor.GAIA.Service.SMS";
        private const string SERVICE_DESC = "SMS Service Topshelf Host";

        /// <summary>
        /// A missing key (null) and an empty value both fall back to SERVICE_NAME, so a blank
        /// config entry never yields an empty service name.
        /// </summary>
        private static string ServiceName
        {
            get 
            {
                string sName = ConfigurationManager.AppSettings["ServiceName"];
                if (!string.IsNullOrEmpty(sName))
                {
                    return sName;
                }
                else
                {
                    return SERVICE_NAME;
                }
            }
        }

        /// <summary>
        /// Same fallback rule as ServiceName, using the "DisplayName" key and DISPLAY_NAME.
        /// </summary>
        private static string DisplayName
        {
            get
            {
                string sName = ConfigurationManager.AppSettings["DisplayName"];
                if (!string.IsNullOrEmpty(sName))
                {
                    return sName;
                }
                else
                {
                    return DISPLAY_NAME;
                }
            }
        }

        /// <summary>
        /// Same fallback rule, using the "ServiceDesc" key and SERVICE_DESC.
        /// </summary>
        private static string ServiceDesc
        {
            get
            {
                string sName = ConfigurationManager.AppSettings["ServiceDesc"];
                if (!string.IsNullOrEmpty(sName))
                {
                    return sName;
                }
                else
                {
                    return SERVICE_DESC;
                }
            }
        }

        public static void Main()
        {
            HostFactory.Run(x =>
            {
                x.Service<TopShelfHost>(s =>
                {
                    // Builds a fresh TopShelfHost with no arguments; the name Topshelf passes in
                    // is ignored.
                    s.ConstructUsing(name => new TopShelfHost());
                    s.WhenStarted(tc => tc.Start());
                    s.WhenStopped(tc => tc.Stop());
                });

                x.RunAsLocalSystem();
                // Each property reads the config when it is evaluated here, so the values come
                // from the config at host start-up.
                x.SetServiceName(ServiceName);
                x.SetDisplayName(DisplayName);
                x.SetDescription(ServiceDesc);
                x.StartManually();
            });
        }
    }
}
