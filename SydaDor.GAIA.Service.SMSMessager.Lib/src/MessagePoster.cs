/*
 * Sends one wrapper and records each step in the store. An expired message is saved as Expired and
 * reported as handled. Otherwise the status is saved as Sending, a signed copy of the message goes
 * to the sender from CommonHelper, and the outcome is saved as Sent or Failed. Every attempt,
 * expired or not, stamps LastRunOn and adds one to RunTimes, which MessageMain uses to cap
 * retries.
 */
using System;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Kernel.Entity;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public class MessagePoster : IMessagePoster
    {
        IMessageStore _messageStore;
        /// <summary>
        /// Read once from CCM.Current.SMSEntry when the poster is built, so the Post thread keeps
        /// the signature it started with.
        /// </summary>
        string _signature = null;

        public MessagePoster()
        {
            _messageStore = new MessageStore();
            this._signature = CCM.Current.SMSEntry.Signature;
        }

        /// <summary>
        /// Returns true for expired messages so the caller does not requeue them; false when no
        /// sender is available, sending throws or the sender reports failure. A status that cannot
        /// be saved is logged and does not change the result.
        /// </summary>
        public bool Post(SMSMessageWrapper wrapper)
        {
            Log.Debug(Constants.LogAppModule, Const.SubAppModule, wrapper.Id + "准备发送");

            bool result = false;
            wrapper.LastRunOn = SystemTime.Now();
            wrapper.RunTimes++;

            // check expiredOn
            if (wrapper.SMSMessage.ExpiredOn.HasValue)
            {
                // For example, an ExpiredOn of 10:00 checked at 10:01 marks the message Expired; a
                // message without ExpiredOn never expires.
                if (wrapper.SMSMessage.ExpiredOn.Value < SystemTime.Now())
                {
                    wrapper.Status = SMSStatus.Expired;
                    try
                    {
                        this._messageStore.UpdateStatus(wrapper);
                    }
                    catch (Exception e)
                    {
                        Log.Exception(Constants.LogAppModule, Const.SubAppModule, e);
                    }

                    return true;
                }
            }

            wrapper.Status = SMSStatus.Sending;

            try
            {
                // If saving Sending throws, the catch below sets result to false and the message
                // is not sent at all.
                this._messageStore.UpdateStatus(wrapper);

                Log.Debug(Constants.LogAppModule, Const.SubAppModule, wrapper.Id + "改状态");

                // Only these fields reach the sender. The signature is added to this copy, so the
                // wrapper's own body stays unsigned and a retry signs it once rather than twice.
                SMSMessage message = new SMSMessage
                {
                    Id = wrapper.Id,
                    SerialNo = wrapper.SerialNo,
                    Body = SignatureBody(wrapper.SMSMessage.Body),
                    ExtendedCode = wrapper.SMSMessage.ExtendedCode,
                    ExpiredOn = wrapper.SMSMessage.ExpiredOn,
                    Mobile = wrapper.SMSMessage.Mobile
                };

                ISMSSender sender = CommonHelper.GetSmsSender();
                // With no sender available, result stays false and the message is marked Failed.
                if (sender != null)
                {
                    result = sender.Send(message);
                }

                Log.Debug(Constants.LogAppModule, Const.SubAppModule, wrapper.Id + "已经调用" + result.ToString());
            }
            catch (Exception e)
            {
                Log.Exception(Constants.LogAppModule, Const.SubAppModule, e);

                //记录日志
                result = false;
            }

            wrapper.Status = result ? SMSStatus.Sent : SMSStatus.Failed;

            try
            {
                this._messageStore.UpdateStatus(wrapper);
            }
            catch (Exception e)
            {
                Log.Exception(Constants.LogAppModule, Const.SubAppModule, e);
            }

            return result;
        }

        /// <summary>
        /// With signature X and body "hello" the result is "【X】hello"; an empty or null signature
        /// leaves the body unchanged.
        /// </summary>
        public string SignatureBody(string body)
        {
            if (string.IsNullOrEmpty(_signature))
            {
                return body;
            }
            else
            {
                return string.Format("【{0}】{1}", _signature, body);
            }
        }
    }
}
