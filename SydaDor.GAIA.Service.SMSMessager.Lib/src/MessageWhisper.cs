/*
 * Each poll builds a fresh MessageStore and returns its new messages; any exception is logged and
 * turned into a null result.
 */
using System;
using System.Collections.Generic;
using SydaDor.GAIA.DomainObjects;
using SydaDor.GAIA.Infrastructure;

namespace SydaDor.GAIA.Service.SMSMessager.Lib
{
    public class MessageWhisper : IMessageWhisper
    {
        /// <summary>
        /// 从中间件拉新数据.
        /// </summary>
        /// <returns></returns>
        public ICollection<SMSMessage> GetNewMessage()
        {
            try
            {
                return new MessageStore().GetNewMessage();
            }
            catch (Exception ex)
            {
                Log.Exception(Constants.LogAppModule, Const.SubAppModule, ex);
                return null;
            }
        }
    }
}
