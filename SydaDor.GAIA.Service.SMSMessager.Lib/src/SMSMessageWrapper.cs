/*
 * Carries one message through the queue with its send state: serial number, status, attempt count
 * and report fields, which MessageStore copies to and from MsgSmsEntity rows.
 */
using SydaDor.GAIA.Kernel.Entity;
using SydaDor.GAIA.DomainObjects;
using System;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public class SMSMessageWrapper
    {
        public SMSMessageWrapper(string id, string serialNo, SMSMessage smsMessage)
        {
            Id = id;
            SerialNo = serialNo;
            this.SMSMessage = smsMessage;
            this.RunTimes = 0;
            this.LastRunOn = null;
            this.Status = SMSStatus.Created;
        }

        /// <summary>
        /// Leaves Id, SerialNo and SMSMessage null and Status at its default value.
        /// </summary>
        public SMSMessageWrapper()
        { }

        public SMSMessage SMSMessage { get; set; }
        public int RunTimes { get; set; }
        public DateTime? LastRunOn { get; set; }
        public SMSStatus Status { get; set; }
        /// <summary>
        /// Id and SerialNo are set only by the three-argument constructor.
        /// </summary>
        public string Id { get; private set; }
        public string SerialNo { get; private set; }

        public bool IsSyncReport { get; set; }
        public DateTime? SyncReportOn { get; set; }
        public string CallbackResult { get; set; }
        public DateTime? ChangedOn { get; set; }
        public string ChangedBy { get; set; }
    }
}
