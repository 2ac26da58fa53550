/*
 * Gives the service's integration tests shared helpers: one static gateway built from App.config
 * settings, message builders, direct reads and writes against the GAIA database, and a polling
 * wait. Every test instance runs Bootstrapper.Run when it is constructed. Stored saves a message
 * through MessageStore; Row and Scalar read rows back; Reached searches what the gateway accepted.
 * Because Gateway is static, all tests share one instance and its Accepted list.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Npgsql;
using SmsGateway;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Kernel.Entity;
using SydaDor.GAIA.Kernel.Entity.MDC;
using SydaDor.GAIA.Kernel.Services;
using SydaDor.GAIA.Service.SMSMessager.Lib;
using Xunit;

// The tests share one database and one gateway, so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SydaDor.GAIA.Service.SMSMessager.Tests
{
    /// <summary>
    /// Runs against the database and the gateway stand-in named in the host's App.config.
    /// </summary>
    public abstract class ServiceTest
    {
        /// <summary>
        /// Only the port of SMSUrl is used; the account and password come from the same
        /// appSettings.
        /// </summary>
        protected static readonly Gateway Gateway = new Gateway(
            new Uri(ConfigurationManager.AppSettings["SMSUrl"]).Port,
            ConfigurationManager.AppSettings["SMSAccount"],
            ConfigurationManager.AppSettings["SMSPassword"]);

        protected ServiceTest()
        {
            // Runs on every construction, before any store or sequence call a test makes.
            Bootstrapper.Run();
        }

        protected static SMSMessage Message(string mobile, string idEnding = "", string source = null)
        {
            // The "N" format gives a fresh id with no hyphens on each call, and idEnding is
            // appended after it.
            string id = Guid.NewGuid().ToString("N") + idEnding;
            return new SMSMessage { Id = id, Mobile = mobile, Body = "hello " + id, AppModule = source };
        }

        /// <summary>
        /// A message stored with a fresh serial number, as Push stores it.
        /// </summary>
        protected static SMSMessageWrapper Stored(SMSMessage message, SMSStatus status = SMSStatus.Queued)
        {
            // The serial number comes from SequenceService under the "SMS_SERIAL_NO" key, while
            // the Id stays the message's own.
            SMSMessageWrapper wrapper = new SMSMessageWrapper(message.Id, SequenceService.Generate("SMS_SERIAL_NO", null), message) { Status = status };
            // The test fails here if the row cannot be added.
            Assert.True(new MessageStore().AddMessage(wrapper));
            return wrapper;
        }

        protected static MsgSmsEntity Row(string serialNo)
        {
            // Single throws unless exactly one row matches the serial number.
            return new MessageStore().QueryMessage(new[] { serialNo }).Single();
        }

        protected static bool Reached(string serialNo)
        {
            // The list is searched under a lock on itself, matching each entry's "seqid" value.
            lock (Gateway.Accepted)
            {
                return Gateway.Accepted.Any(m => m["seqid"] == serialNo);
            }
        }

        protected static object Scalar(string sql, params object[] values)
        {
            using (NpgsqlConnection connection = new NpgsqlConnection(ConfigurationManager.ConnectionStrings["GAIA"].ConnectionString))
            using (NpgsqlCommand command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Parameters are named by position (p0, p1, …), so the SQL must refer to them
                    // as @p0, @p1 and so on.
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                connection.Open();
                // Returns the first column of the first row. Statements that return no rows, such
                // as the grants, also go through here.
                return command.ExecuteScalar();
            }
        }

        protected static void WaitUntil(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Checks the condition every 200 ms, for up to 40 seconds.
            while (!condition() && watch.Elapsed < TimeSpan.FromSeconds(40))
            {
                Thread.Sleep(200);
            }
            // Evaluates once more, so a timeout fails the test while a condition met right at the
            // limit still passes.
            Assert.True(condition());
        }
    }
}
