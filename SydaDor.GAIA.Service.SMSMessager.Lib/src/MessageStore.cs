/*
 * Translates between the service's message objects and the MsgSmsEntity rows of IMsgSmsService.
 * Both reads call the service's GetUnCompleteWork. GetNewMessage returns bare SMSMessage objects
 * for Push, which gives them new serial numbers. GetUnCompleteWork returns wrappers that keep the
 * stored serial number and send progress. Writes go through AddMessage for a whole new row,
 * UpdateStatus for send progress, and AddReport, UpdateReport and QueryMessage for delivery
 * reports.
 */
using System.Collections.Generic;
using System.Linq;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Kernel.Entity;
using SydaDor.GAIA.Kernel.Entity.MDC;
using SydaDor.GAIA.Kernel.Services.MDC.Implementation;
using SydaDor.GAIA.Kernel.Services.MDC.Interfaces;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public class MessageStore : IMessageStore
    {
        /// <summary>
        /// Created in the constructor, so each MessageStore has its own service instance.
        /// </summary>
        private IMsgSmsService _msgSmsService;

        public MessageStore()
        {
            this._msgSmsService = new MsgSmsService();
        }

        public ICollection<SMSMessage> GetNewMessage()
        {
            var list = _msgSmsService.GetUnCompleteWork();

            // Both reads return null rather than an empty list when the service has no rows.
            if (!list.IsNullOrEmpty())
            {
                // SerialNo, Status and RunTimes are not carried over, so Push gives each of these
                // rows a fresh serial number and saves it again.
                return list.Select(p => new SMSMessage
                {
                    Id = p.Id,
                    AppModule = p.Source,
                    SenderId = p.SenderId,
                    RecipientId = p.RecipientId,
                    ExtendedCode = p.ExtendedCode,
                    Mobile = p.Mobile,
                    Body = p.Contents,
                    ExpiredOn = p.ExpiredOn,
                    Segment1 = p.Segment1,
                    Segment2 = p.Segment2,
                    Segment3 = p.Segment3,
                    Segment4 = p.Segment4,
                    Segment5 = p.Segment5,
                    CreatedOn = p.CreatedOn,
                    CreatedBy = p.CreatedBy
                }).ToList();
            }

            return null;
        }

        public ICollection<SMSMessageWrapper> GetUnCompleteWork()
        {
            var list = _msgSmsService.GetUnCompleteWork();
            if (!list.IsNullOrEmpty())
            {
                // The three-argument constructor sets Status to Created, and the initializer then
                // replaces it with the stored status.
                return list.Select(p => new SMSMessageWrapper(p.Id, p.SerialNo, new SMSMessage
                {
                    Id = p.Id,
                    AppModule = p.Source,
                    SenderId = p.SenderId,
                    RecipientId = p.RecipientId,
                    ExtendedCode = p.ExtendedCode,
                    Mobile = p.Mobile,
                    Body = p.Contents,
                    ExpiredOn = p.ExpiredOn,
                    Segment1 = p.Segment1,
                    Segment2 = p.Segment2,
                    Segment3 = p.Segment3,
                    Segment4 = p.Segment4,
                    Segment5 = p.Segment5,
                    CreatedOn = p.CreatedOn,
                    CreatedBy = p.CreatedBy
                })
                {
                    Status = p.Status,
                    RunTimes = p.RunTimes,
                    LastRunOn = p.LastRunOn,
                    IsSyncReport = p.IsSyncReport,
                    SyncReportOn = p.SyncReportOn,
                    CallbackResult = p.CallbackResult,
                    ChangedOn = p.ChangedOn,
                    ChangedBy = p.ChangedBy
                }).ToList();
            }

            return null;
        }

        public bool AddMessage(SMSMessageWrapper wrapper)
        {
            // Builds a full row. OriginalId comes from the message's own Id, and Source and
            // Contents come from AppModule and Body, the reverse of how the reads fill those two.
            MsgSmsEntity entity = new MsgSmsEntity
            {
                Id = wrapper.Id,
                SerialNo = wrapper.SerialNo,
                OriginalId = wrapper.SMSMessage.Id,
                Source = wrapper.SMSMessage.AppModule,
                SenderId = wrapper.SMSMessage.SenderId,
                RecipientId = wrapper.SMSMessage.RecipientId,
                ExtendedCode = wrapper.SMSMessage.ExtendedCode,
                Mobile = wrapper.SMSMessage.Mobile,
                Contents = wrapper.SMSMessage.Body,
                ExpiredOn = wrapper.SMSMessage.ExpiredOn,
                Segment1 = wrapper.SMSMessage.Segment1,
                Segment2 = wrapper.SMSMessage.Segment2,
                Segment3 = wrapper.SMSMessage.Segment3,
                Segment4 = wrapper.SMSMessage.Segment4,
                Segment5 = wrapper.SMSMessage.Segment5,
                Status = wrapper.Status,
                RunTimes = wrapper.RunTimes,
                LastRunOn = wrapper.LastRunOn,
                IsSyncReport = wrapper.IsSyncReport,
                SyncReportOn = wrapper.SyncReportOn,
                CallbackResult = wrapper.CallbackResult,
                CreatedOn = wrapper.SMSMessage.CreatedOn,
                CreatedBy = wrapper.SMSMessage.CreatedBy,
                ChangedOn = wrapper.ChangedOn,
                ChangedBy = wrapper.ChangedBy
            };

            return this._msgSmsService.Save(entity);
        }

        public bool UpdateStatus(SMSMessageWrapper wrapper)
        {
            // Only Id and the send-progress fields are set, with ChangedOn and ChangedBy stamped
            // now; which columns change is decided by the service's UpdateStatus.
            MsgSmsEntity entity = new MsgSmsEntity
            {
                Id = wrapper.Id,
                Status = wrapper.Status,
                RunTimes = wrapper.RunTimes,
                LastRunOn = wrapper.LastRunOn,
                ChangedOn = SystemTime.Now(),
                ChangedBy = Const.SubAppModule
            };

            return this._msgSmsService.UpdateStatus(entity);
        }

        /// <summary>
        /// Stores one delivery report row as given.
        /// </summary>
        public bool AddReport(MsgSmsReportEntity entity)
        {
            return this._msgSmsService.AddReport(entity);
        }

        /// <summary>
        /// Takes a row read by QueryMessage after MessageReporter has set its report fields.
        /// </summary>
        public bool UpdateReport(MsgSmsEntity entity)
        {
            return this._msgSmsService.UpdateReport(entity);
        }

        /// <summary>
        /// Looks up stored rows by serial number, the key that delivery reports carry.
        /// </summary>
        public ICollection<MsgSmsEntity> QueryMessage(ICollection<string> serialNos)
        {
            return this._msgSmsService.GetSMSBySerialNos(serialNos);
        }
    }
}
