/*
 * Tests post a unified-order form to a fresh test host and check its JSON answer in three cases:
 * signed payment parameters on success, error code 1 for a non-numeric total fee, and error code 2
 * carrying the payment service's answer when that service refuses the order. Each test disposes
 * its own host through await using.
 */
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Plugins.Tests
{
    public class WechatPayTests
    {
        /// <summary>
        /// Pairs with a null value are filtered out, so passing null for openId sends no OpenId
        /// field at all.
        /// </summary>
        private static (string, string)[] Order(string totalFee, string openId) => new[]
        {
            ("appid", "wx0123456789"), ("mch_id", "1900000109"), ("key", "192006250b4c09247ec02edce69f6a2d"), ("body", "会员充值"),
            ("attach", "分店"), ("out_trade_no", "ORDER-1"), ("total_fee", totalFee), ("spbill_create_ip", "127.0.0.1"), ("OpenId", openId)
        }.Where(p => p.Item2 != null).ToArray();

        [Fact]
        public async Task AUnifiedOrderAnswersWithTheSignedPaymentParameters()
        {
            await using var host = await TestHost.StartAsync();

            var answer = await host.PostFormAsync("WechatPayUnifiedOrder", Order("88", "oUpF8uMuAJO_M2pxb1Q9zNjWeS6o"));
            var text = await answer.Content.ReadAsStringAsync();
            var json = JObject.Parse(text);

            // The signed string lists parameter names in ascending order, wraps the prepay id in
            // package, and appends the merchant key. The MD5 of its UTF-8 bytes, as uppercase hex,
            // must equal paySign.
            var signed = $"appId=wx0123456789&nonceStr={json["nonce_str"]}&package=prepay_id={json["prepay_id"]}&signType=MD5&timeStamp={json["timestamp"]}&key=192006250b4c09247ec02edce69f6a2d";
            Assert.Equal(0, (int)json["ErrCode"]);
            Assert.Equal("wx0123456789", (string)json["appId"]);
            Assert.StartsWith("wx", (string)json["prepay_id"]);
            Assert.Equal(Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(signed))), (string)json["paySign"]);
            // Comparing with JObject.ToString checks that the body is exactly Newtonsoft's
            // indented rendering, not merely equivalent JSON.
            Assert.Equal(json.ToString(), text);
        }

        [Fact]
        public async Task ATotalFeeThatIsNotANumberGivesErrorCode1()
        {
            await using var host = await TestHost.StartAsync();

            var json = await host.PostAsync("WechatPayUnifiedOrder", Order("eighty", "oUpF8uMuAJO_M2pxb1Q9zNjWeS6o"));

            Assert.Equal(1, (int)json["ErrCode"]);
            Assert.Equal("eighty 不是一个有效的数字", (string)json["Message"]);
        }

        [Fact]
        public async Task AnOrderTheServiceRefusesGivesErrorCode2WithItsAnswer()
        {
            await using var host = await TestHost.StartAsync();

            // Without OpenId the service answers FAIL, and its raw JSON answer comes back as the
            // Message string, which is parsed below.
            var json = await host.PostAsync("WechatPayUnifiedOrder", Order("88", null));

            var serviceAnswer = JObject.Parse((string)json["Message"]);
            Assert.Equal(2, (int)json["ErrCode"]);
            Assert.Equal("FAIL", (string)serviceAnswer["return_code"]);
            Assert.Contains("openid", (string)serviceAnswer["return_msg"]);
        }
    }
}
