/*
 * Entry point for the SMS service. The static Start and Stop drive one shared MessageMain and also
 * start or stop a sender obtained from CommonHelper. SendOne and Send only hand messages to
 * MessageMain.Push, which stores and queues them for the Post thread.
 */
using System;
using System.Collections.Generic;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Infrastructure;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public class SMSMessageService : ISMSMessageService
    {
        private static MessageMain _messageMain = new MessageMain();

        public static void Start()
        {
            if (_messageMain != null)
            {
                _messageMain.Start();
            }

            // The queue threads are started before the sender is.
            ISMSSender sender = CommonHelper.GetSmsSender();
            if (sender != null)
            {
                sender.Start();
            }
        }

        public static void Stop()
        {
            if (_messageMain != null)
            {
                _messageMain.Stop();
            }

            // The worker threads are stopped and leftover work is saved before the sender is
            // stopped.
            ISMSSender sender = CommonHelper.GetSmsSender();
            if (sender != null)
            {
                sender.Stop();
            }
        }

        /// <summary>
        /// A null message is ignored and still returns true; true means the message was queued, not
        /// that it was delivered.
        /// </summary>
        public bool SendOne(SMSMessage message)
        {
            if (message != null)
            {
                try
                {
                    _messageMain.Push(new List<SMSMessage> { message });
                }
                catch (Exception ex)
                {
                    Log.Exception(Constants.LogAppModule, Const.SubAppModule, ex);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// 发送多条
        /// </summary>
        /// <param name="messages"></param>
        /// <returns></returns>
        public bool Send(ICollection<SMSMessage> messages)
        {
            // Returns false only when Push throws.
            try
            {
                _messageMain.Push(messages);
            }
            catch (Exception e)
            {
                Log.Exception(Constants.LogAppModule, Const.SubAppModule, e);
                return false;
            }
            return true;
        }
    }
}
