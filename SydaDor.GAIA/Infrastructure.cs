using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Kernel.Entity;

namespace SydaDor.GAIA.Infrastructure
{
    /// <summary>
    /// The settings that Bootstrapper.Run loaded.
    /// </summary>
    public class CCM
    {
        public static CCM Current { get; internal set; }

        public SMSEntry SMSEntry { get; internal set; }
    }

    public static class Bootstrapper
    {
        /// <summary>
        /// Loads the appSettings into CCM.Current; run before anything reads them.
        /// </summary>
        public static void Run()
        {
            NameValueCollection settings = ConfigurationManager.AppSettings;
            CCM.Current = new CCM
            {
                SMSEntry = new SMSEntry
                {
                    SMSType = Convert.ToInt32(settings["SMSType"]),
                    Signature = settings["SMSSignature"],
                    Url = settings["SMSUrl"],
                    Account = settings["SMSAccount"],
                    Password = settings["SMSPassword"]
                }
            };
        }
    }

    public static class Constants
    {
        public const string LogAppModule = "GAIA";
    }

    public static class SystemTime
    {
        public static DateTime Now()
        {
            return DateTime.Now;
        }
    }

    /// <summary>
    /// Writes one line to the console: time, level, module, sub-module and message.
    /// </summary>
    public static class Log
    {
        public static void Debug(string appModule, string subModule, string message)
        {
            Write("DEBUG", appModule, subModule, message);
        }

        public static void Debug(string appModule, string subModule, string format, params object[] args)
        {
            Write("DEBUG", appModule, subModule, string.Format(format, args));
        }

        public static void Info(string appModule, string subModule, string message)
        {
            Write("INFO", appModule, subModule, message);
        }

        public static void Exception(string appModule, string subModule, System.Exception exception)
        {
            Write("ERROR", appModule, subModule, exception.ToString());
        }

        private static void Write(string level, string appModule, string subModule, string message)
        {
            Console.WriteLine("{0:yyyy-MM-dd HH:mm:ss.fff} {1} [{2}/{3}] {4}", SystemTime.Now(), level, appModule, subModule, message);
        }
    }

    public static class IoC
    {
        /// <summary>
        /// Creates the type whose assembly-qualified name stands in appSettings under the name.
        /// </summary>
        public static T Resolve<T>(string name)
        {
            return (T)Activator.CreateInstance(Type.GetType(ConfigurationManager.AppSettings[name], true));
        }
    }

    public static class CollectionExtensions
    {
        public static bool IsNullOrEmpty<T>(this ICollection<T> collection)
        {
            return collection == null || collection.Count == 0;
        }
    }

    /// <summary>
    /// A client of the SMS gateway.
    /// </summary>
    public interface ISMSSender
    {
        bool Send(SMSMessage message);
        void Start();
        void Stop();
        ICollection<SMSReportModel> GetReport();
    }
}

namespace SydaDor.GAIA.Core
{
    /// <summary>
    /// Told by the SMS service whether a message of its source was delivered; other programs
    /// implement it.
    /// </summary>
    public interface ISMSReportCallback
    {
        bool Execute(string id, string originalId, bool success);
    }
}
