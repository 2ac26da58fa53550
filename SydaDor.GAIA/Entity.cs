using System;

namespace SydaDor.GAIA.Kernel.Entity
{
    /// <summary>
    /// A message's send state, stored as its number.
    /// </summary>
    public enum SMSStatus
    {
        Created = 0,
        Queued = 1,
        Sending = 2,
        Sent = 3,
        Failed = 4,
        Expired = 5,
        Paused = 6
    }

    /// <summary>
    /// The SMS settings: which gateway client to use, the signature and how to reach the gateway.
    /// </summary>
    public class SMSEntry
    {
        public int SMSType { get; set; }
        public string Signature { get; set; }
        public string Url { get; set; }
        public string Account { get; set; }
        public string Password { get; set; }
    }

    /// <summary>
    /// One item of a system code, such as a source and its report callback.
    /// </summary>
    public class SystemCodeEntity
    {
        public string ItemName { get; set; }
        public string ItemValue { get; set; }
    }
}

namespace SydaDor.GAIA.Kernel.Entity.MDC
{
    /// <summary>
    /// A row of table MsgSms; each property is the column of the same name.
    /// </summary>
    public class MsgSmsEntity
    {
        public string Id { get; set; }
        public string SerialNo { get; set; }
        public string OriginalId { get; set; }
        public string Source { get; set; }
        public string SenderId { get; set; }
        public string RecipientId { get; set; }
        public string ExtendedCode { get; set; }
        public string Mobile { get; set; }
        public string Contents { get; set; }
        public DateTime? ExpiredOn { get; set; }
        public string Segment1 { get; set; }
        public string Segment2 { get; set; }
        public string Segment3 { get; set; }
        public string Segment4 { get; set; }
        public string Segment5 { get; set; }
        public SMSStatus Status { get; set; }
        public int RunTimes { get; set; }
        public DateTime? LastRunOn { get; set; }
        public bool IsSyncReport { get; set; }
        public DateTime? SyncReportOn { get; set; }
        public string CallbackResult { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ChangedOn { get; set; }
        public string ChangedBy { get; set; }
    }

    /// <summary>
    /// A row of table MsgSmsReport; each property is the column of the same name.
    /// </summary>
    public class MsgSmsReportEntity
    {
        public string Id { get; set; }
        public string SerialNo { get; set; }
        public string Moblie { get; set; }
        public DateTime? SubmitOn { get; set; }
        public DateTime? ReceiveOn { get; set; }
        public string ErrorCode { get; set; }
        public string Description { get; set; }
        public string ServiceCode { get; set; }
        public string ExtendedCode { get; set; }
        public string ExtendedCodeRev { get; set; }
        public string Status { get; set; }
        public string Segment1 { get; set; }
        public string Segment2 { get; set; }
        public string Segment3 { get; set; }
        public string Segment4 { get; set; }
        public string Segment5 { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
        public DateTime? ChangedOn { get; set; }
        public string ChangedBy { get; set; }
    }
}
