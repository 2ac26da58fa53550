/*
 * Runs one pass of pulling and recording delivery reports.
 */
namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public interface IMessageReporter
    {
        void Report();
    }
}
