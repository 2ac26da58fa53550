/*
 * Sends one queued wrapper; MessageMain requeues it when this returns false.
 */
namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public interface IMessagePoster
    {
        bool Post(SMSMessageWrapper wrapper);
    }
}
