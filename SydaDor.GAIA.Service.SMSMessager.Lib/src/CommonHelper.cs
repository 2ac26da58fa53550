/*
 * Chooses the ISMSSender from CCM.Current.SMSEntry.SMSType on each call. A value of 1 builds a new
 * HttpGetEMay, 2 builds a new HttpPostOther, and any other value resolves the "sendersms"
 * registration from IoC. Any exception is logged and yields null, and callers check for null
 * before using the result.
 */
using System;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Infrastructure.EMay;
using SydaDor.GAIA.Kernel.Entity;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public class CommonHelper
    {
        public static ISMSSender GetSmsSender()
        {
            ISMSSender sender = null;
            try
            {
                SMSEntry smsEntry = CCM.Current.SMSEntry;

                if (smsEntry.SMSType == 1)
                {
                    sender = new HttpGetEMay();
                }
                else if (smsEntry.SMSType == 2)
                {
                    sender = new HttpPostOther();
                }
                else
                {
                    sender = IoC.Resolve<ISMSSender>("sendersms");
                }
            }
            catch (Exception e)
            {
                Log.Exception(Constants.LogAppModule, Const.SubAppModule, e);
            }
            return sender;
        }
    }
}
