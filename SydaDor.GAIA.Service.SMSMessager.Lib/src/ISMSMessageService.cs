/*
 * Declares a WCF service contract for submitting SMS messages, either as a collection or singly;
 * each operation returns a bool.
 */
using System.Collections.Generic;
using System.ServiceModel;
using SydaDor.GAIA.DomainObjects;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    [ServiceContract]
    public interface ISMSMessageService
    {
        [OperationContract]
        bool Send(ICollection<SMSMessage> messages);

        [OperationContract]
        bool SendOne(SMSMessage messages);
    }
}
