/*
 * Connects the Topshelf start and stop calls to SMSMessageService. Start runs the bootstrapper,
 * starts the static service, then opens a WCF ServiceHost for it. Stop undoes this in reverse
 * order. Start must run before Stop, because _serviceHost is only set in Start.
 */
using System.ServiceModel;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Service.SMSMessager.Lib;

namespace SydaDor.GAIA.Service.SMSMessager.TopShelf
{
    public class TopShelfHost
    {
        /// <summary>
        /// Null until Start assigns it.
        /// </summary>
        private ServiceHost _serviceHost;

        public TopShelfHost()
        {
        }

        public void Start()
        {
            // Runs first, before any logging or service start.
            Bootstrapper.Run();

            Log.Info(
                Constants.LogAppModule,
                Const.SubAppModule,
                "Start SMSMessageService begin.");

            // The static service starts before the WCF host opens, so it is running before the
            // endpoint exists.
            SMSMessageService.Start();

            // Hosts ISMSMessageService at the endpoint in App.config.
            this._serviceHost = new ServiceHost(typeof(SMSMessageService));
            this._serviceHost.Open();

            Log.Info(
                Constants.LogAppModule,
                Const.SubAppModule,
                "Start SMSMessageService successfully.");
        }

        public void Stop()
        {
            Log.Info(
                Constants.LogAppModule,
                Const.SubAppModule,
                "Stop SMSMessageService begin.");

            // The host closes before the static service stops, which reverses the order used in
            // Start.
            this._serviceHost.Close();

            SMSMessageService.Stop();

            Log.Info(
                Constants.LogAppModule,
                Const.SubAppModule,
                "Stop SMSMessageService successfully.");
        }
    }
}
