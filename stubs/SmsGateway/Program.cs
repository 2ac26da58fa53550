// Stand-in for the SMS gateway (a server that can't be had here): a small HTTP server on
// 127.0.0.1 speaking the gateway protocol by GET query or POST form. It checks the account,
// refuses a send whose mobile is empty or not all digits, records and prints each accepted
// message, and hands one delivery report per accepted message out once.
// Usage: SmsGateway.exe PORT ACCOUNT PASSWORD
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Xml.Linq;

namespace SmsGateway
{
    public class Gateway
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly string _account, _password;
        private readonly List<XElement> _reports = new List<XElement>();

        /// <summary>
        /// Each accepted sendsms call's fields: phone, message, seqid, addserial.
        /// </summary>
        public readonly List<NameValueCollection> Accepted = new List<NameValueCollection>();

        public Gateway(int port, string account, string password)
        {
            this._account = account;
            this._password = password;
            this._listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            this._listener.Start();
            this._listener.BeginGetContext(this.Serve, null);
        }

        public static void Main(string[] args)
        {
            new Gateway(int.Parse(args[0]), args[1], args[2]);
            Console.WriteLine("SMS gateway stand-in on 127.0.0.1:{0}; Ctrl+C stops it.", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }

        private void Serve(IAsyncResult result)
        {
            HttpListenerContext context = this._listener.EndGetContext(result);
            this._listener.BeginGetContext(this.Serve, null);

            NameValueCollection fields = new NameValueCollection();
            using (StreamReader body = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                foreach (string pair in (context.Request.Url.Query.TrimStart('?') + "&" + body.ReadToEnd()).Split('&').Where(p => p.Contains("=")))
                {
                    string[] field = pair.Replace('+', ' ').Split(new[] { '=' }, 2);
                    fields.Add(Uri.UnescapeDataString(field[0]), Uri.UnescapeDataString(field[1]));
                }
            }

            string error = "0";
            object message = "ok";
            lock (this.Accepted)
            {
                string call = context.Request.Url.AbsolutePath.Trim('/');
                if (fields["cdkey"] != this._account || fields["password"] != this._password)
                {
                    error = "-1";
                    message = "wrong account or password";
                }
                else if (call == "sendsms")
                {
                    string phone = fields["phone"] ?? "";
                    if (phone.Length == 0 || !phone.All(char.IsDigit))
                    {
                        error = "-2";
                        message = "bad mobile";
                    }
                    else
                    {
                        this.Accepted.Add(fields);
                        Console.WriteLine("Accepted {0} to {1}: {2}", fields["seqid"], phone, fields["message"]);
                        string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                        this._reports.Add(new XElement("report",
                            new XElement("Id", Guid.NewGuid().ToString("N")),
                            new XElement("SerialNo", fields["seqid"]),
                            new XElement("Mobile", phone),
                            new XElement("ExtendedCode", fields["addserial"]),
                            new XElement("SubmitOn", now),
                            new XElement("ReceiveOn", now),
                            new XElement("ErrorCode", "DELIVRD"),
                            new XElement("Status", "0")));
                    }
                }
                else if (call == "getreport")
                {
                    message = this._reports.ToArray();
                    this._reports.Clear();
                }
                else if (call != "regist" && call != "logout")
                {
                    error = "-9";
                    message = "unknown call " + call;
                }
            }

            byte[] answer = Encoding.UTF8.GetBytes(new XElement("response", new XElement("error", error), new XElement("message", message)).ToString());
            context.Response.ContentType = "text/xml; charset=utf-8";
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }
    }
}
