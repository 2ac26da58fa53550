/*
 * Checks one MessageReporter.Report round after real sends, and that MessageMain.Push stores a
 * message as Queued under its own Id. TestReportCallback plays the callback another program would
 * register. It picks its answer from the ending of the message Id, so one round covers callbacks
 * that confirm, deny and throw.
 */
using System;
using System.Linq;
using SydaDor.GAIA.Core;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Kernel.Entity;
using SydaDor.GAIA.Kernel.Entity.MDC;
using SydaDor.GAIA.Service.SMSMessager.Lib;
using Xunit;

namespace SydaDor.GAIA.Service.SMSMessager.Tests
{
    /// <summary>
    /// Stands for another program's report callback: the message Id's ending picks its answer.
    /// </summary>
    public class TestReportCallback : ISMSReportCallback
    {
        public bool Execute(string id, string originalId, bool success)
        {
            if (id.EndsWith("throw"))
            {
                throw new InvalidOperationException("callback refused " + originalId);
            }
            return success && id.EndsWith("true");
        }
    }

    public class MessageReporterTests : ServiceTest
    {
        [Fact]
        public void ReportRoundStoresReportsMarksMessagesAndRunsCallbacks()
        {
            // Registers this assembly's callback under source TESTS as "file.dll, type name", plus
            // a NOCOMMA source whose value has no comma; on conflict do nothing keeps reruns from
            // failing on rows that are already there.
            Scalar("insert into SysCode (App, Type, ItemName, ItemValue) values (@p0, @p1, @p2, @p3), (@p0, @p1, 'NOCOMMA', 'Crm.Sms.dll') on conflict do nothing",
                "GAIA", "SMS_REPORT_CALLBACK", "TESTS", typeof(TestReportCallback).Assembly.GetName().Name + ".dll, " + typeof(TestReportCallback).FullName);
            SMSMessageWrapper[] sent = new[] { Message("13800138001"), Message("13800138002", "true", "TESTS"), Message("13800138003", "false", "TESTS"), Message("13800138004", "throw", "TESTS"), Message("13800138005", "", "NOCOMMA") }
                .Select(m => Stored(m)).ToArray();
            foreach (SMSMessageWrapper wrapper in sent)
            {
                Assert.True(new MessagePoster().Post(wrapper));
            }

            new MessageReporter().Report();

            MsgSmsEntity[] rows = sent.Select(w => Row(w.SerialNo)).ToArray();
            Assert.All(rows, r => Assert.True(r.IsSyncReport && r.SyncReportOn.HasValue));
            // Each sent message must have exactly one stored report with Status '0', so one round
            // may not store the same gateway report twice.
            Assert.All(sent, w => Assert.Equal(1L, Scalar("select count(*) from MsgSmsReport where SerialNo = @p0 and Status = '0'", w.SerialNo)));
            // Expected results: N/A for the message sent without a source, the callback's answer
            // as text, the exception text when the callback throws, and null for the source whose
            // callback value has no comma.
            Assert.Equal("N/A", rows[0].CallbackResult);
            Assert.Equal("true", rows[1].CallbackResult);
            Assert.Equal("false", rows[2].CallbackResult);
            Assert.Contains("InvalidOperationException: callback refused " + sent[3].Id, rows[3].CallbackResult);
            Assert.Null(rows[4].CallbackResult);
        }

        [Fact]
        public void PushedMessageIsStoredWithItsSerialNumber()
        {
            SMSMessage message = Message("13800138000");

            new MessageMain().Push(new[] { message });

            SMSMessageWrapper stored = new MessageStore().GetUnCompleteWork().Single(w => w.Id == message.Id);
            Assert.Equal(SMSStatus.Queued, stored.Status);
            Assert.Equal(message.Id, Row(stored.SerialNo).Id);
        }
    }
}
