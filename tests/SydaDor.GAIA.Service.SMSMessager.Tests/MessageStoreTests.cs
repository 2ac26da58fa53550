/*
 * Checks MessageStore and SequenceService against the database. A stored message comes back from
 * the unfinished-work query with its status, run count, report flag and callback result. A status
 * update changes only status and run count. Serial numbers drawn in parallel are distinct and keep
 * growing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SydaDor.GAIA.Kernel.Entity;
using SydaDor.GAIA.Kernel.Entity.MDC;
using SydaDor.GAIA.Kernel.Services;
using SydaDor.GAIA.Service.SMSMessager.Lib;
using Xunit;

namespace SydaDor.GAIA.Service.SMSMessager.Tests
{
    public class MessageStoreTests : ServiceTest
    {
        [Fact]
        public void StoreGivesBackTheStateAndUpdateStatusKeepsTheRest()
        {
            MessageStore store = new MessageStore();
            SMSMessageWrapper wrapper = Stored(Message("13800138000"), SMSStatus.Paused);
            wrapper.RunTimes = 2;
            wrapper.IsSyncReport = true;
            wrapper.CallbackResult = "N/A";
            store.AddMessage(wrapper);

            SMSMessageWrapper loaded = store.GetUnCompleteWork().Single(w => w.Id == wrapper.Id);
            Assert.Equal(wrapper.SerialNo, loaded.SerialNo);
            Assert.Equal(SMSStatus.Paused, loaded.Status);
            Assert.Equal(2, loaded.RunTimes);
            Assert.True(loaded.IsSyncReport);
            Assert.Equal("N/A", loaded.CallbackResult);
            Assert.Equal(wrapper.SMSMessage.Body, loaded.SMSMessage.Body);

            loaded.Status = SMSStatus.Failed;
            loaded.RunTimes = 3;
            Assert.True(store.UpdateStatus(loaded));

            MsgSmsEntity row = Row(wrapper.SerialNo);
            Assert.Equal(SMSStatus.Failed, row.Status);
            Assert.Equal(3, row.RunTimes);
            Assert.Equal("13800138000", row.Mobile);
            Assert.Equal(wrapper.SMSMessage.Body, row.Contents);
            Assert.True(row.IsSyncReport);
            Assert.Equal("N/A", row.CallbackResult);
            // Failed is not among the unfinished statuses, so the message must drop out; the
            // fallback covers a store that gives null rather than an empty list.
            Assert.DoesNotContain(store.GetUnCompleteWork() ?? new List<SMSMessageWrapper>(), w => w.Id == wrapper.Id);
        }

        [Fact]
        public void SerialNumbersAreDistinctAndGrowing()
        {
            // The counter is bumped and returned by a single upsert statement, so twenty parallel
            // draws must still give twenty distinct numbers; a null prefix leaves the bare number
            // for long.Parse.
            long[] taken = Enumerable.Range(0, 20).AsParallel().Select(i => long.Parse(SequenceService.Generate("SMS_SERIAL_NO", null))).ToArray();
            long next = long.Parse(SequenceService.Generate("SMS_SERIAL_NO", null));

            Assert.Equal(20, taken.Distinct().Count());
            Assert.True(next > taken.Max());
        }
    }
}
