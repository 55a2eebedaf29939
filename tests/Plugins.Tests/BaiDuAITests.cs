/*
 * Posts form requests to the BaiDuAI server API methods on a test host and reads back the text
 * answers. Every call sends an image url and idCardSide=front. The theory runs each recognition
 * method twice: once with an outside address that the server fetches through the loopback peer,
 * set as the process-wide default proxy, and once with the peer's own loopback address, where the
 * recognized text must not come back. The fact checks how failed steps are worded and that GET is
 * refused.
 */
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xunit;

namespace Plugins.Tests
{
    public class BaiDuAITests
    {
        /// <summary>
        /// Every method gets the same two fields, so idCardSide=front is sent even to methods that
        /// have no card side.
        /// </summary>
        private static async Task<HttpResponseMessage> CallAsync(TestHost host, string method, string url)
        {
            return await host.Client.PostAsync("ServerApi/BaiDuAI/" + method,
                new FormUrlEncodedContent(new Dictionary<string, string> { ["url"] = url, ["idCardSide"] = "front" }));
        }

        [Theory]
        [InlineData("GeneralBasicUrlDemo")]
        [InlineData("DrivingLicenseDemo")]
        [InlineData("VehicleLicenseDemo")]
        [InlineData("BankcardDemo")]
        [InlineData("BusinessLicenseDemo")]
        [InlineData("VatInvoiceDemo")]
        public async Task EachMethodRecognizesTheImageAtAPublicUrlAndRefusesALoopbackOne(string method)
        {
            await using var peer = await EchoServer.StartAsync();
            await using var host = await TestHost.StartAsync();
            // HttpClient.DefaultProxy is shared by the whole process, so the old value is kept and
            // put back in finally, even if the call throws.
            var proxy = HttpClient.DefaultProxy;
            string answer;
            // The server reaches the public address through the peer as its web proxy.
            HttpClient.DefaultProxy = new WebProxy(peer.BaseUrl, true);
            try
            {
                // The peer's /image route answers with the name and address lines, so these only
                // appear in the answer if the server's fetch went through the proxy.
                answer = await (await CallAsync(host, method, "http://203.0.113.10/image")).Content.ReadAsStringAsync();
            }
            finally
            {
                HttpClient.DefaultProxy = proxy;
            }
            // The url now points straight at the loopback peer, and the last assertion expects the
            // name from /image to be absent.
            var loopback = await (await CallAsync(host, method, peer.BaseUrl + "image")).Content.ReadAsStringAsync();

            Assert.Contains("\"张三\"", answer);
            Assert.Contains("\"北京市\"", answer);
            Assert.DoesNotContain("error_code", answer);
            Assert.DoesNotContain("张三", loopback);
        }

        [Fact]
        public async Task AFailedStepAnswersWithTheMethodsOwnMessageAndGetIsRefused()
        {
            await using var host = await TestHost.StartAsync();

            // An empty url makes the step fail: one method is expected to answer with the
            // exception's own text, the other with its fixed message.
            var idCard = await (await CallAsync(host, "GeneralBasicUrlDemo", "")).Content.ReadAsStringAsync();
            var drivingLicense = await (await CallAsync(host, "DrivingLicenseDemo", "")).Content.ReadAsStringAsync();
            // GET on a form-post method is expected to give 405.
            var get = await host.Client.GetAsync("ServerApi/BaiDuAI/BankcardDemo");

            Assert.StartsWith("System.InvalidOperationException", idCard);
            Assert.Equal("识别失败，请检查配置重新尝试", drivingLicense);
            Assert.Equal(HttpStatusCode.MethodNotAllowed, get.StatusCode);
        }
    }
}
