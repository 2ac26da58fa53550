/*
 * Holds the sub-module name written to logs and to the CreatedBy and ChangedBy fields.
 */
namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public class Const
    {
        public const string SubAppModule = "SMS Messager Service";
    }
}
