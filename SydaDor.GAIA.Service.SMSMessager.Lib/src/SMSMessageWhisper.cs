/*
 * Declares contracts for an SMS message store and source: fetching new messages, listing
 * unfinished wrapped work, adding and updating wrappers, and recording report entities.
 */
using System.Collections.Generic;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Infrastructure.EMay;
using System.ServiceModel;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    #region Interface

    public interface IMessageStore
    {
        ICollection<SMSMessage> GetNewMessage();
        ICollection<SMSMessageWrapper> GetUnCompleteWork();

        bool AddMessage(SMSMessageWrapper wrapper);
        bool UpdateStatus(SMSMessageWrapper wrapper);

        bool AddReport(Kernel.Entity.MDC.MsgSmsReportEntity entity);
        bool UpdateReport(Kernel.Entity.MDC.MsgSmsEntity entity);
        /// <summary>
        /// Looks up stored SMS entities by a collection of serial numbers.
        /// </summary>
        ICollection<Kernel.Entity.MDC.MsgSmsEntity> QueryMessage(ICollection<string> serialNos);
    }

    public interface IMessageWhisper
    {
        ICollection<SMSMessage> GetNewMessage();
    }
    #endregion
}
