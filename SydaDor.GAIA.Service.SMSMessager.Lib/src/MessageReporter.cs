/*
 * Pulls delivery reports from the current sender, stores every report and marks the matching sent
 * message as reported. When that message's Source has an entry in the SMS_REPORT_CALLBACK system
 * codes, the named class is loaded from an assembly in the application directory and told whether
 * delivery succeeded. Its answer, or the exception text, goes to CallbackResult. Callback objects
 * are cached per Source for the life of the reporter.
 */
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Kernel.Services;
using SydaDor.GAIA.Kernel.Entity.MDC;
using SydaDor.GAIA.Core;
using SydaDor.GAIA.DomainObjects;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public class MessageReporter : IMessageReporter
    {
        IMessageStore _messageStore = new MessageStore();

        /// <summary>
        /// Maps a Source name to "assembly file, class name"; it is filled once in the constructor.
        /// </summary>
        private Dictionary<string, string> _reportCallbackConfig = new Dictionary<string, string>();
        /// <summary>
        /// Holds only callbacks that were created successfully, so a Source that failed is tried
        /// again on each report.
        /// </summary>
        private Dictionary<string, ISMSReportCallback> _reportCallback = new Dictionary<string, ISMSReportCallback>();

        public MessageReporter()
        {
            var config = SystemCodeService.Get("GAIA", "SMS_REPORT_CALLBACK", true);

            if (!config.IsNullOrEmpty())
            {
                foreach (var c in config)
                {
                    // Dictionary.Add throws on a repeated item name, so item names must be unique
                    // for the constructor to finish.
                    _reportCallbackConfig.Add(c.ItemName, c.ItemValue);
                }
            }
        }

        public void Report()
        {
            Log.Debug(Constants.LogAppModule, Const.SubAppModule, "Get report started");

            var list = GetReport();

            if (!list.IsNullOrEmpty())
            {
                Log.Debug(Constants.LogAppModule, Const.SubAppModule, "Get reports total:{0}", list.Count);

                // One query fetches the stored messages for every serial number in this batch, and
                // each report is then matched against that list.
                var smsList = this._messageStore.QueryMessage(list.Select(p => p.SerialNo).ToList());

                foreach (SMSReportModel report in list)
                {
                    // Every report is stored, whether or not it matches a message. A throwing
                    // AddReport is not caught here, so it ends this pass and is logged by
                    // MessageMain's Report loop.
                    this._messageStore.AddReport(new MsgSmsReportEntity
                    {
                        Id = report.Id,
                        SerialNo = report.SerialNo,
                        Moblie = report.Mobile,
                        SubmitOn = report.SubmitOn,
                        ReceiveOn = report.ReceiveOn,
                        ErrorCode = report.ErrorCode,
                        Description = report.Description,
                        ServiceCode = report.ServiceCode,
                        ExtendedCode = report.ExtendedCode,
                        ExtendedCodeRev = report.ExtendedCodeRev,
                        Status = report.Status,
                        Segment1 = report.Segment1,
                        Segment2 = report.Segment2,
                        Segment3 = report.Segment3,
                        Segment4 = report.Segment4,
                        Segment5 = report.Segment5,
                        CreatedOn = SystemTime.Now(),
                        CreatedBy = Const.SubAppModule,
                        ChangedOn = null,
                        ChangedBy = null
                    });

                    var sms = smsList.FirstOrDefault(p => p.SerialNo == report.SerialNo);

                    if (sms != null)
                    {
                        sms.IsSyncReport = true;
                        // SyncReportOn takes the report's SubmitOn, not the time the report was
                        // processed.
                        sms.SyncReportOn = report.SubmitOn;
                        sms.ChangedOn = SystemTime.Now();
                        sms.ChangedBy = Const.SubAppModule;

                        // An empty or unconfigured Source gives "N/A". A configured Source with no
                        // loadable callback leaves CallbackResult as it was.
                        if (!string.IsNullOrEmpty(sms.Source) && _reportCallbackConfig.ContainsKey(sms.Source))
                        {
                            var callback = GetCallback(sms.Source, _reportCallbackConfig[sms.Source]);
                            if (callback != null)
                            {
                                try
                                {
                                    // A report Status of "0" is passed as success, and any other
                                    // status as failure.
                                    var result = callback.Execute(sms.Id, sms.OriginalId, report.Status == "0");
                                    // The result's text is stored in lower case.
                                    sms.CallbackResult = result.ToString().ToLower();
                                }
                                catch (Exception ex)
                                {
                                    Log.Exception(Constants.LogAppModule, Const.SubAppModule, ex);
                                    sms.CallbackResult = ex.ToString();
                                }
                            }

                        }
                        else
                        {
                            sms.CallbackResult = "N/A";
                        }

                        try
                        {
                            this._messageStore.UpdateReport(sms);
                        }
                        catch (Exception ex)
                        {
                            Log.Exception(Constants.LogAppModule, Const.SubAppModule, ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the cached callback for a Source, or loads and caches it when that works;
        /// otherwise returns null.
        /// </summary>
        private ISMSReportCallback GetCallback(string source, string config)
        {
            if (_reportCallback.ContainsKey(source))
            {
                return _reportCallback[source];
            }

            try
            {
                // A config without a comma or an assembly that cannot be loaded is logged and
                // yields null, like a class that cannot be created.
                var configSplit = config.Split(',');

                // For the config "Callbacks.dll, My.Callback" the assembly path is the application
                // base directory plus Callbacks.dll, and the class name is My.Callback; text after
                // a second comma is ignored.
                var assemblyPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, configSplit[0].Trim());
                var className = configSplit[1].Trim();

                // A missing file returns null without a log entry.
                if (File.Exists(assemblyPath))
                {
                    var asm = Assembly.LoadFrom(assemblyPath);

                    // The class name is matched ignoring case. An object that is not an
                    // ISMSReportCallback gives null and is not cached.
                    var callback = asm.CreateInstance(className, true, BindingFlags.CreateInstance, null, null, null, null) as ISMSReportCallback;
                    if (callback != null)
                    {
                        _reportCallback.Add(source, callback);
                        return callback;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Exception(Constants.LogAppModule, Const.SubAppModule, ex);
            }

            return null;
        }

        private ICollection<SMSReportModel> GetReport()
        {
            // A new sender is fetched from CommonHelper on every pass; without one, the pass gets
            // no reports.
            ISMSSender sender = CommonHelper.GetSmsSender();
            if (sender != null)
            {
                return sender.GetReport();
            }
            return null;
        }
    }
}
