// Stand-in for the WeChat Pay V3 client library, with only the members the unified-order command calls, and for
// the payment service behind it (a billing service, not reached here): Unifiedorder signs the order as WeChat
// Pay does (MD5 over the sorted parameters and the merchant key) and a plain in-process service answers it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Senparc.Weixin.TenPay;

namespace Senparc.CO2NET
{
    public static class Register
    {
        /// <summary>
        /// The library's start-up registration; this stand-in has nothing to register.
        /// </summary>
        public static void RegisterCO2NET()
        {
        }
    }
}

namespace Senparc.Weixin.TenPay
{
    public enum TenPayV3Type
    {
        JSAPI
    }
}

namespace Senparc.Weixin.TenPay.V3
{
    public static class TenPayV3Util
    {
        public static string GetNoncestr()
        {
            return Guid.NewGuid().ToString("N").ToUpperInvariant();
        }

        public static string GetTimestamp()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString();
        }

        /// <summary>
        /// WeChat Pay's MD5 signature: the non-empty parameters sorted by name as "k=v" joined by '&amp;', then
        /// "&amp;key=" and the merchant key, hashed and written in upper-case hex.
        /// </summary>
        public static string CreateMd5Sign(IDictionary<string, string> parameters, string key)
        {
            var text = string.Join("&", parameters.Where(p => !string.IsNullOrEmpty(p.Value)).OrderBy(p => p.Key, StringComparer.Ordinal)
                .Select(p => p.Key + "=" + p.Value)) + "&key=" + key;
            return Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text)));
        }
    }

    public class TenPayV3UnifiedorderRequestData
    {
        public TenPayV3UnifiedorderRequestData(string appId, string mchId, string body, string outTradeNo, int totalFee, string spbillCreateIp,
            string notifyUrl, TenPayV3Type tradeType, string openid, string key, string nonceStr, string deviceInfo, string timeStart,
            string timeExpire, string detail, string attach)
        {
            Key = key;
            Parameters = new Dictionary<string, string>
            {
                ["appid"] = appId,
                ["mch_id"] = mchId,
                ["device_info"] = deviceInfo,
                ["nonce_str"] = nonceStr,
                ["body"] = body,
                ["detail"] = detail,
                ["attach"] = attach,
                ["out_trade_no"] = outTradeNo,
                ["total_fee"] = totalFee.ToString(),
                ["spbill_create_ip"] = spbillCreateIp,
                ["time_start"] = timeStart,
                ["time_expire"] = timeExpire,
                ["notify_url"] = notifyUrl,
                ["trade_type"] = tradeType.ToString(),
                ["openid"] = openid
            };
            Parameters["sign"] = TenPayV3Util.CreateMd5Sign(Parameters, key);
        }

        public string Key { get; }

        public Dictionary<string, string> Parameters { get; }
    }

    public class UnifiedorderResult
    {
        public string return_code { get; set; }

        public string return_msg { get; set; }

        public string result_code { get; set; }

        public string nonce_str { get; set; }

        public string prepay_id { get; set; }
    }

    public static class TenPayV3
    {
        private static readonly string[] Required = { "appid", "mch_id", "nonce_str", "body", "out_trade_no", "total_fee", "spbill_create_ip", "notify_url", "trade_type" };

        /// <summary>
        /// Places the order with the payment service. The stand-in service checks what it requires and answers
        /// with a prepay id made from the merchant and the order number.
        /// </summary>
        public static UnifiedorderResult Unifiedorder(TenPayV3UnifiedorderRequestData dataInfo, int timeOut)
        {
            var order = dataInfo.Parameters;
            var missing = Required.Where(name => string.IsNullOrEmpty(order[name])).ToList();
            if (order["trade_type"] == nameof(TenPayV3Type.JSAPI) && string.IsNullOrEmpty(order["openid"]))
            {
                missing.Add("openid");
            }
            if (string.IsNullOrEmpty(dataInfo.Key))
            {
                missing.Add("key");
            }
            if (int.Parse(order["total_fee"]) <= 0)
            {
                missing.Add("total_fee");
            }
            if (missing.Count > 0)
            {
                return new UnifiedorderResult { return_code = "FAIL", return_msg = "缺少参数或参数无效：" + string.Join(",", missing) };
            }
            var prepayId = "wx" + Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(order["mch_id"] + order["out_trade_no"]))).ToLowerInvariant();
            return new UnifiedorderResult
            {
                return_code = "SUCCESS",
                return_msg = "OK",
                result_code = "SUCCESS",
                nonce_str = TenPayV3Util.GetNoncestr(),
                prepay_id = prepayId
            };
        }

        /// <summary>
        /// The paySign a JSAPI payment page passes on: the signature over appId, timeStamp, nonceStr, package and
        /// signType with the merchant key.
        /// </summary>
        public static string GetJsPaySign(string appId, string timeStamp, string nonceStr, string package, string key, string signType = "MD5")
        {
            return TenPayV3Util.CreateMd5Sign(new Dictionary<string, string>
            {
                ["appId"] = appId,
                ["timeStamp"] = timeStamp,
                ["nonceStr"] = nonceStr,
                ["package"] = package,
                ["signType"] = signType
            }, key);
        }
    }
}
