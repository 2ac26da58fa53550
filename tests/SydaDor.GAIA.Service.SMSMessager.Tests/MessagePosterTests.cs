/*
 * Checks MessagePoster.Post against the gateway stub and the stored MsgSms row, for each SMSType
 * route. A sendable message reaches the gateway signed and ends Sent after one run. A refused
 * mobile or missing settings give false and end Failed, and a past expiry gives true and ends
 * Expired unsent. With update rights on MsgSms revoked, Post still returns instead of throwing.
 */
using System.Linq;
using SydaDor.GAIA.Infrastructure;
using SydaDor.GAIA.Kernel.Entity;
using SydaDor.GAIA.Service.SMSMessager.Lib;
using Xunit;

namespace SydaDor.GAIA.Service.SMSMessager.Tests
{
    public class MessagePosterTests : ServiceTest
    {
        /// <summary>
        /// SMSType 1 sends by GET, 2 by POST, any other through the "sendersms" entry.
        /// </summary>
        [Theory]
        [InlineData(1)]
        [InlineData(2)]
        [InlineData(7)]
        public void PostedMessageReachesTheGatewaySignedAndEndsSent(int smsType)
        {
            CCM.Current.SMSEntry.SMSType = smsType;
            SMSMessageWrapper wrapper = Stored(Message("13800138000"));

            Assert.True(new MessagePoster().Post(wrapper));

            // The gateway stub records the form fields of every accepted send, and seqid must
            // equal the wrapper's SerialNo; Single also fails if that serial number was accepted
            // twice.
            string sent = Gateway.Accepted.Single(m => m["seqid"] == wrapper.SerialNo)["message"];
            Assert.Equal("【" + CCM.Current.SMSEntry.Signature + "】" + wrapper.SMSMessage.Body, sent);
            Assert.Equal(SMSStatus.Sent, Row(wrapper.SerialNo).Status);
            Assert.Equal(1, Row(wrapper.SerialNo).RunTimes);
        }

        [Fact]
        public void RefusedMobileOrNoSenderEndsFailed()
        {
            SMSMessageWrapper wrapper = Stored(Message("1380013800x")), unsent = Stored(Message("13800138000"));
            MessagePoster poster = new MessagePoster();

            Assert.False(poster.Post(wrapper));
            // Without settings no sender can be picked.
            CCM.Current = null;
            Assert.False(poster.Post(unsent));

            Assert.False(Reached(wrapper.SerialNo) || Reached(unsent.SerialNo));
            Assert.Equal(SMSStatus.Failed, Row(wrapper.SerialNo).Status);
            Assert.Equal(SMSStatus.Failed, Row(unsent.SerialNo).Status);
        }

        [Fact]
        public void ExpiredMessageEndsExpiredUnsent()
        {
            var message = Message("13800138000");
            message.ExpiredOn = SystemTime.Now().AddMinutes(-1);
            SMSMessageWrapper wrapper = Stored(message);

            Assert.True(new MessagePoster().Post(wrapper));

            Assert.False(Reached(wrapper.SerialNo));
            Assert.Equal(SMSStatus.Expired, Row(wrapper.SerialNo).Status);
        }

        [Fact]
        public void StatusThatCannotBeSavedLeavesPostAnswering()
        {
            var message = Message("13800138000");
            message.ExpiredOn = SystemTime.Now().AddMinutes(-1);
            SMSMessageWrapper wrapper = Stored(Message("13800138000")), expired = Stored(message);

            // Revoking update rights makes every status write to MsgSms fail, so Post has to cope
            // with a failed save for both a sendable and an expired message.
            Scalar("revoke update on MsgSms from current_user");
            try
            {
                // Without a saved status, the sendable message is expected to stop before the
                // gateway and report false, while the expired one still reports true.
                Assert.False(new MessagePoster().Post(wrapper));
                Assert.True(new MessagePoster().Post(expired));
            }
            finally
            {
                // Done in finally so that a failed assertion does not leave later tests without
                // update rights.
                Scalar("grant update on MsgSms to current_user");
            }
            Assert.False(Reached(wrapper.SerialNo));
            // The Expired status could not be written, so the row keeps Queued, the status it held
            // before Post.
            Assert.Equal(SMSStatus.Queued, Row(expired.SerialNo).Status);
        }
    }
}
