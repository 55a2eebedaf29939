/*
 * Exposes POST endpoints on the Forguncy server API that read an image URL from the posted form
 * and send the image to the Baidu OCR client. Each endpoint reads the `ApiKey` and `SecretKey`
 * from the `WebConfig` row whose `ID` is 1. It then builds an `Ocr` client with those keys and
 * checks the URL with `PublicImageUrl`. It downloads the image bytes without following redirects
 * and writes the recognition result to the response as text. `GeneralBasicUrlDemo` reports
 * failures with the full exception text. The other five endpoints report any failure with one
 * fixed message.
 */
using GrapeCity.Forguncy.ServerApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Threading.Tasks;
using Baidu.Aip.Ocr;
using System.Net.Http;
using Microsoft.AspNetCore.Http;
using Forguncy.U8UserControl;
using Newtonsoft.Json.Linq;	



namespace BaiDuAI
{
    public class BaiDuAI : ForguncyApi
    {
        [PostAttribute]
        public async Task GeneralBasicUrlDemo()
        {
            try
            {
                // Two form fields are read: `url` holds the image address and `idCardSide` is
                // passed to `Idcard` exactly as posted.
                var form = await Context.Request.ReadFormAsync();
               
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                // Credentials are looked up on every request, so a change to the `WebConfig` row
                // is picked up by the next call.
                var webConfig = DataAccess.GetTableData("WebConfig", key);
              
                var API_KEY = webConfig["ApiKey"].ToString();
                var SECRET_KEY = webConfig["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                // The value 60000 is handed unchanged to the SDK client's `Timeout` property.
                client.Timeout = 60000;


                using HttpClient httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                // `PublicImageUrl` runs before the request is built. When it throws, nothing is
                // downloaded and the catch block reports the error.
                var response = httpClient.GetAsync(PublicImageUrl(form["url"]));
                // The whole response body becomes the image bytes passed to the OCR call.
                var image = response.Result.Content.ReadAsByteArrayAsync().Result;

                var idCardSide = form["idCardSide"];
                // Options are given as strings: orientation detection is on and risk detection is
                // off.
                var options = new Dictionary<string, object>{
                    {"detect_direction", "true"},
                    {"detect_risk", "false"}
                };


                // The SDK result's `ToString()` text is written as the response body.
                var result = client.Idcard(image, idCardSide, options);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception e)
            {

                // The full exception text, including the stack trace, goes back to the caller. The
                // other endpoints send only a fixed message.
                await Context.Response.WriteAsync(e.ToString());
            }


        }

        [PostAttribute]
        public async Task DrivingLicenseDemo()
        {
            try
            {
                // Follows the same flow as `GeneralBasicUrlDemo`. Only the OCR method, its options
                // and the error reply differ.
                var form = Context.Request.ReadFormAsync().Result;
                
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var webConfig = DataAccess.GetTableData("WebConfig", key);
               
                var API_KEY = webConfig["ApiKey"].ToString();
                var SECRET_KEY = webConfig["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                using HttpClient httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                var response = httpClient.GetAsync(PublicImageUrl(form["url"]));
                var image = response.Result.Content.ReadAsByteArrayAsync().Result;

                var options = new Dictionary<string, object>{
                    {"detect_direction", "true"}
                    
                };


                var result = client.DrivingLicense(image, options);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                // Exception details are discarded, so a rejected address, a bad key and a timeout
                // all produce the same reply.
                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }

        [PostAttribute]
        public async Task VehicleLicenseDemo()
        {
            try
            {
                var form = await Context.Request.ReadFormAsync();
               
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var webConfig = DataAccess.GetTableData("WebConfig", key);
              
                var API_KEY = webConfig["ApiKey"].ToString();
                var SECRET_KEY = webConfig["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                using HttpClient httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                var response = httpClient.GetAsync(PublicImageUrl(form["url"]));
                var image = response.Result.Content.ReadAsByteArrayAsync().Result;

                // Adds `accuracy` set to `normal` next to orientation detection for the vehicle
                // licence call.
                var options = new Dictionary<string, object>{
                    {"detect_direction", "true"},
                    {"accuracy", "normal"}
                    
                };


                var result = client.VehicleLicense(image, options);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }

        [PostAttribute]
        public async Task BankcardDemo()
        {
            try
            {
                var form = Context.Request.ReadFormAsync().Result;
               
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var webConfig = DataAccess.GetTableData("WebConfig", key);
                
                var API_KEY = webConfig["ApiKey"].ToString();
                var SECRET_KEY = webConfig["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                using HttpClient httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                var response = httpClient.GetAsync(PublicImageUrl(form["url"]));
                var image = response.Result.Content.ReadAsByteArrayAsync().Result;

              
                // `Bankcard` is called with the image bytes alone; no options dictionary is
                // passed.
                var result = client.Bankcard(image);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }
        
        [PostAttribute]
        public async Task BusinessLicenseDemo()
        {
            try
            {
                var form = Context.Request.ReadFormAsync().Result;
              
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var webConfig = DataAccess.GetTableData("WebConfig", key);
               
                var API_KEY = webConfig["ApiKey"].ToString();
                var SECRET_KEY = webConfig["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                using HttpClient httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                var response = httpClient.GetAsync(PublicImageUrl(form["url"]));
                var image = response.Result.Content.ReadAsByteArrayAsync().Result;

            
                // Like `Bankcard`, `BusinessLicense` gets only the image bytes.
                var result = client.BusinessLicense(image);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }

        
        [PostAttribute]
        public async Task VatInvoiceDemo()
        {
            try
            {
                var form = Context.Request.ReadFormAsync().Result;
               
                var key = new ColumnValuePair
                {
                    ColumnName = "ID",
                    Value = 1
                };

                var webConfig = DataAccess.GetTableData("WebConfig", key);
               
                var API_KEY = webConfig["ApiKey"].ToString();
                var SECRET_KEY = webConfig["SecretKey"].ToString();
                var client = new Baidu.Aip.Ocr.Ocr(API_KEY, SECRET_KEY);
                client.Timeout = 60000;


                using HttpClient httpClient = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false });
                var response = httpClient.GetAsync(PublicImageUrl(form["url"]));
                var image = response.Result.Content.ReadAsByteArrayAsync().Result;

               
                // `VatInvoice` also takes only the image bytes. Errors fall through to the same
                // fixed message.
                var result = client.VatInvoice(image);
                await Context.Response.WriteAsync(result.ToString());


            }
            catch (Exception )
            {

                await Context.Response.WriteAsync("识别失败，请检查配置重新尝试");
            }
        }
        
        /// <summary>
        /// 只下载公网地址上的图片：主机解析到本机、内网或保留地址时抛出异常。下载处也不跟随重定向，以免被转到这些地址。
        /// </summary>
        private static string PublicImageUrl(string url)
        {
            // Every address the host resolves to is checked, and one internal address is enough to
            // reject the URL. A string that does not parse as an absolute URI skips the check and
            // is returned as given.
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && Dns.GetHostAddresses(uri.DnsSafeHost).Any(IsInternalAddress))
            {
                // The message is the fixed text followed by the rejected URL.
                throw new ArgumentException("图片地址不是公网地址：" + url);
            }
            // The URL is returned unchanged, so the caller downloads exactly what was checked.
            return url;
        }

        /// <summary>
        /// Returns true for loopback, private, link-local, shared, multicast and reserved
        /// addresses, using IPv4 byte rules or the IPv6 address properties.
        /// </summary>
        private static bool IsInternalAddress(IPAddress address)
        {
            if (address.IsIPv4MappedToIPv6)
            {
                address = address.MapToIPv4();
            }
            if (address.AddressFamily == AddressFamily.InterNetwork)
            {
                var bytes = address.GetAddressBytes();
                return bytes[0] == 0 || bytes[0] == 10 || bytes[0] == 127 || bytes[0] >= 224
                    || (bytes[0] == 100 && bytes[1] >= 64 && bytes[1] < 128)
                    || (bytes[0] == 169 && bytes[1] == 254)
                    || (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] < 32)
                    || (bytes[0] == 192 && bytes[1] == 168);
            }
            // For IPv6, the unspecified address `::`, loopback, link-local, site-local,
            // unique-local and multicast addresses count as internal. Any other IPv6 address
            // passes.
            return address.Equals(IPAddress.IPv6Any) || IPAddress.IsLoopback(address) || address.IsIPv6LinkLocal
                || address.IsIPv6SiteLocal || address.IsIPv6UniqueLocal || address.IsIPv6Multicast;
        }

    }
}
