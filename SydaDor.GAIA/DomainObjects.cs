/*
 * Plain data holders with settable properties and no behaviour: one outgoing message as another
 * program hands it over, and one delivery report from the gateway. The report's property names
 * match the element names that the gateway stub writes into its report XML.
 */
using System;

namespace SydaDor.GAIA.DomainObjects
{
    /// <summary>
    /// A message handed to the SMS service by another program, over WCF or through the store.
    /// </summary>
    public class SMSMessage
    {
        public string Id { get; set; }
        public string SerialNo { get; set; }
        public string AppModule { get; set; }
        public string SenderId { get; set; }
        public string RecipientId { get; set; }
        public string ExtendedCode { get; set; }
        public string Mobile { get; set; }
        /// <summary>
        /// Holds the text without the signature; the poster tests expect the gateway to receive it
        /// as 【signature】 followed by this body.
        /// </summary>
        public string Body { get; set; }
        /// <summary>
        /// When this time has already passed, the poster tests expect the message to end Expired
        /// without reaching the gateway.
        /// </summary>
        public DateTime? ExpiredOn { get; set; }
        public string Segment1 { get; set; }
        public string Segment2 { get; set; }
        public string Segment3 { get; set; }
        public string Segment4 { get; set; }
        public string Segment5 { get; set; }
        public DateTime? CreatedOn { get; set; }
        public string CreatedBy { get; set; }
    }

    /// <summary>
    /// One delivery report from the gateway; Status "0" means delivered.
    /// </summary>
    public class SMSReportModel
    {
        public string Id { get; set; }
        public string SerialNo { get; set; }
        public string Mobile { get; set; }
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
    }
}
