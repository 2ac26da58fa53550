/*
 * Talks to the SMS gateway: each ISMSSender method is one named call through Call, which builds
 * the query from CCM.Current's account and the call's name/value pairs, hands it to the
 * overridable Request and checks the XML answer's error. Send, Start and Stop let transport and
 * parse exceptions through, while GetReport logs them and returns null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Kernel.Entity;

namespace SydaDor.GAIA.Infrastructure.EMay
{
    /// <summary>
    /// Gateway client that calls SMSUrl + the call's name with a GET query string. The answer is
    /// &lt;response&gt;&lt;error&gt;0&lt;/error&gt;&lt;message&gt;...&lt;/message&gt;&lt;/response&gt;, error 0 meaning success.
    /// </summary>
    public class HttpGetEMay : ISMSSender
    {
        private const string SubModule = "SMS Gateway";
        private const string TimeFormat = "yyyy-MM-dd HH:mm:ss";

        public bool Send(SMSMessage message)
        {
            // True only when the answer's error is 0 and the answer has a message element.
            // SerialNo goes out as seqid and ExtendedCode as addserial.
            return this.Call("sendsms", "phone", message.Mobile, "message", message.Body, "seqid", message.SerialNo, "addserial", message.ExtendedCode) != null;
        }

        public void Start()
        {
            // The answer is ignored here, and a failing error is only logged by Call.
            this.Call("regist");
        }

        public void Stop()
        {
            this.Call("logout");
        }

        /// <summary>
        /// Each &lt;report&gt; child element sets the SMSReportModel member of its name; returns null
        /// when the call fails.
        /// </summary>
        public ICollection<SMSReportModel> GetReport()
        {
            try
            {
                XElement message = this.Call("getreport");
                if (message == null)
                {
                    return null;
                }

                // An answer with no report elements gives an empty list, not null.
                return message.Elements("report").Select(r =>
                {
                    SMSReportModel report = new SMSReportModel();
                    foreach (XElement field in r.Elements())
                    {
                        // Child names must match property names exactly, case included, and names
                        // with no matching property are skipped.
                        PropertyInfo property = typeof(SMSReportModel).GetProperty(field.Name.LocalName);
                        if (property != null)
                        {
                            // Any property that is not of type string is parsed as a date in
                            // TimeFormat, so one badly formatted value throws and the whole batch
                            // comes back null.
                            property.SetValue(report, property.PropertyType == typeof(string) ? (object)field.Value : DateTime.ParseExact(field.Value, TimeFormat, CultureInfo.InvariantCulture));
                        }
                    }
                    return report;
                }).ToList();
            }
            catch (Exception ex)
            {
                Log.Exception(Constants.LogAppModule, SubModule, ex);
                return null;
            }
        }

        /// <summary>
        /// Sends the account, password and the name/value pairs; returns the answer's message
        /// element, or null when its error is not 0.
        /// </summary>
        private XElement Call(string name, params string[] pairs)
        {
            SMSEntry entry = CCM.Current.SMSEntry;
            // Only the values are escaped, and a null value becomes empty. For example, the pairs
            // phone, 123, message, a b append &phone=123&message=a%20b. The pairs are read two at
            // a time, name then value.
            StringBuilder query = new StringBuilder("cdkey=" + Uri.EscapeDataString(entry.Account ?? "") + "&password=" + Uri.EscapeDataString(entry.Password ?? ""));
            for (int i = 0; i < pairs.Length; i += 2)
            {
                query.Append("&" + pairs[i] + "=" + Uri.EscapeDataString(pairs[i + 1] ?? ""));
            }

            // Trimming the Url's trailing slashes leaves exactly one slash before the call name.
            // An answer that is not XML throws here.
            XElement response = XElement.Parse(this.Request(entry.Url.TrimEnd('/') + "/" + name, query.ToString()));
            // A missing error element casts to null and also counts as failure.
            if ((string)response.Element("error") != "0")
            {
                Log.Info(Constants.LogAppModule, SubModule, name + " failed: " + response);
                return null;
            }
            return response.Element("message");
        }

        protected virtual string Request(string url, string query)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(url + "?" + query);
            }
        }
    }

    /// <summary>
    /// Gateway client that sends the same calls as a POST form body.
    /// </summary>
    public class HttpPostOther : HttpGetEMay
    {
        protected override string Request(string url, string query)
        {
            using (WebClient client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                return client.UploadString(url, query);
            }
        }
    }
}
