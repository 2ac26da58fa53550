/*
 * Drives the whole service through TopShelfHost. Rows are stored or inserted before and after
 * Start, and messages are also sent through the WCF endpoint. The test waits until every row is
 * Sent, the refused message has run five times and Failed, and the polled row's sync report is
 * written. It then checks that Stop closes the endpoint.
 */
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Kernel.Entity;
using SydaDor.GAIA.Service.SMSMessager.Lib;
using SydaDor.GAIA.Service.SMSMessager.TopShelf;
using Xunit;

namespace SydaDor.GAIA.Service.SMSMessager.Tests
{
    public class TopShelfHostTests : ServiceTest
    {
        private static SMSStatus Status(string id)
        {
            // The Status column is read as an int and cast to the enum.
            return (SMSStatus)(int)Scalar("select Status from MsgSms where Id = @p0", id);
        }

        /// <summary>
        /// The service's life as the host runs it; the service can start once in a process.
        /// </summary>
        [Fact]
        public void HostSendsWaitingPolledAndWcfMessagesUntilStopped()
        {
            // The Created and Paused rows are both expected to end up Sent.
            SMSMessageWrapper created = Stored(Message("13800138010"), SMSStatus.Created);
            SMSMessageWrapper paused = Stored(Message("13800138011"), SMSStatus.Paused);
            // The mobile ending in a letter is expected to be retried until RunTimes is 5 and then
            // marked Failed.
            SMSMessage one = Message("13800138012"), batched = Message("13800138013"), refused = Message("1380013801x");
            ChannelFactory<ISMSMessageService> factory = new ChannelFactory<ISMSMessageService>(
                new BasicHttpBinding(), "http://127.0.0.1:5098/SMSMessageService");
            TopShelfHost host = new TopShelfHost();

            // Inserted with plain SQL before Start, bypassing MessageStore, so the rows already
            // waiting when the host starts are covered.
            Scalar("insert into MsgSms (Id, Mobile, Contents, Status) values (@p0, '13800138016', 'waiting', 0)", created.Id + "-waiting");
            host.Start();
            // A poll and a report round that the database refuses do not stop the service.
            Scalar("revoke update on SysSequence from current_user; revoke insert on MsgSmsReport from current_user");
            try
            {
                // Inserted while the grants are revoked, so the first attempts to handle it meet
                // refused writes.
                Scalar("insert into MsgSms (Id, Mobile, Contents, Status) values (@p0, '13800138014', 'polled', 0)", created.Id + "-polled");
                // Gives the running service time to attempt rounds while the database refuses
                // them.
                Thread.Sleep(6000);
            }
            finally
            {
                // Restores the grants even if the insert throws, so the rest of the test and later
                // tests can write again.
                Scalar("grant update on SysSequence to current_user; grant insert on MsgSmsReport to current_user");
            }
            ISMSMessageService client = factory.CreateChannel();
            Assert.True(client.Send(new List<SMSMessage> { batched, refused }));
            Assert.True(client.SendOne(one));
            // A null message is expected to be accepted and return true.
            Assert.True(client.SendOne(null));
            // A message without an Id is rejected with false.
            Assert.False(client.Send(new List<SMSMessage> { new SMSMessage { Mobile = "13800138015", Body = "no Id" } }));

            WaitUntil(() => Status(created.Id) == SMSStatus.Sent && Status(paused.Id) == SMSStatus.Sent
                && Status(one.Id) == SMSStatus.Sent && Status(batched.Id) == SMSStatus.Sent && Status(created.Id + "-polled") == SMSStatus.Sent
                && Status(created.Id + "-waiting") == SMSStatus.Sent
                && (int)Scalar("select RunTimes from MsgSms where Id = @p0", refused.Id) == 5);
            Assert.Equal(SMSStatus.Failed, Status(refused.Id));
            // The later checks depend on the polled row having this Status and a SerialNo.
            string polled = (string)Scalar("select SerialNo from MsgSms where Id = @p0 and Status = 3", created.Id + "-polled");
            Assert.True(Reached(polled));
            Assert.True(Reached((string)Scalar("select SerialNo from MsgSms where Id = @p0", created.Id + "-waiting")));
            // Waits for the polled row's sync report to record "N/A" as its CallbackResult.
            WaitUntil(() => "N/A".Equals(Scalar("select CallbackResult from MsgSms where SerialNo = @p0 and IsSyncReport", polled)));

            host.Stop();
            // After Stop, the endpoint no longer answers, so a new channel's call throws.
            Assert.ThrowsAny<CommunicationException>(() => factory.CreateChannel().SendOne(one));
        }
    }
}
