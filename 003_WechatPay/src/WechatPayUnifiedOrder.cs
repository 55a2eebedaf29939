/*
 * Places a WeChat Pay unified order for a JSAPI payment from a Forguncy server-side command, then
 * returns the data a web page needs to start the payment. The formula properties set in the
 * designer supply the account, order and callback settings. ExecuteAsync evaluates them in the
 * request context, adds the payer's OpenId from the request parameters, and sends one order
 * request through the Senparc TenPay V3 API. On success it signs the returned prepay_id and writes
 * a JSON object straight to the HTTP response; otherwise it returns an error result. Bad input and
 * unexpected exceptions use ErrCode 1, and a rejected order uses ErrCode 2.
 */
using GrapeCity.Forguncy.Commands;
using OpenDingTalkCommand;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Senparc.CO2NET;
using Senparc.Weixin.TenPay;
using Senparc.Weixin.TenPay.V3;
using System;
using System.Diagnostics;
using System.Threading.Tasks;

namespace WechatPay
{
    [ResourcesCategory("Command_Category_WeChat"), GrapeCity.Forguncy.Plugin.Icon("pack://application:,,,/WechatPay;component/Resources/WeChat unified order.png")]
    public class WechatPayUnifiedOrder : Command, ICommandExecutableInServerSideAsync
    {
        /// <summary>        
        /// 命令在命令管理器显示的文字
        /// </summary>        
        /// <returns></returns>        
        public override string ToString()
        {
            return "微信统一下单";
        }

        /// <summary>
        /// Limits the command to server-side execution, which matches the async server interface
        /// the class implements and is the only path through ExecuteAsync.
        /// </summary>
        public override CommandScope GetCommandScope()
        {
            return CommandScope.ExecutableInServer;
        }

        [GrapeCity.Forguncy.Plugin.FormulaProperty, System.ComponentModel.DisplayName("公众账号ID"),
                System.ComponentModel.Description("微信支付分配的公众账号ID（企业号corpid即为此appId）"),
            System.ComponentModel.DataAnnotations.Required]
        public object appid { get; set; }

        [GrapeCity.Forguncy.Plugin.FormulaProperty, System.ComponentModel.DisplayName("商户号(mch_id)"),
                System.ComponentModel.Description("微信支付分配的商户号"),
            System.ComponentModel.DataAnnotations.Required]
        public object mch_id { get; set; }

        /// <summary>
        /// The merchant secret is used twice: in the unified order request and in computing the MD5
        /// JS payment signature. It must match the key set on the merchant platform, or the
        /// signatures it produces will not match.
        /// </summary>
        [GrapeCity.Forguncy.Plugin.FormulaProperty, System.ComponentModel.DisplayName("密钥key"),
                System.ComponentModel.Description("商户平台设置的密钥key, 示例'192006250b4c09247ec02edce69f6a2d'\r\n" +
                    "key设置路径：微信商户平台(pay.weixin.qq.com)-->账户设置-->API安全-->密钥设置 "),
            System.ComponentModel.DataAnnotations.Required]
        public object key { get; set; }

        [GrapeCity.Forguncy.Plugin.FormulaProperty, System.ComponentModel.DisplayName("商品描述"),
            System.ComponentModel.Description("最大支持128个字符,示例：'腾讯充值中心-QQ会员充值'"),
            System.ComponentModel.DataAnnotations.MaxLength(128),
            System.ComponentModel.DataAnnotations.Required]
        public object body { get; set; }

        [GrapeCity.Forguncy.Plugin.FormulaProperty, System.ComponentModel.DisplayName("附加数据"),
            System.ComponentModel.Description("附加数据，在查询API和支付通知中原样返回，可作为自定义参数使用。最大支持127个字符，示例'深圳分店'"),
            System.ComponentModel.DataAnnotations.MaxLength(127)]
        public object attach { get; set; }

        [GrapeCity.Forguncy.Plugin.FormulaProperty, System.ComponentModel.DisplayName("商户订单号"),
            System.ComponentModel.Description("商户系统内部订单号，要求32个字符内，只能是数字、大小写字母_-|* 且在同一个商户号下唯一。"),
            System.ComponentModel.DataAnnotations.Required,
            System.ComponentModel.DataAnnotations.MaxLength(32)]
        public object out_trade_no { get; set; }

        /// <summary>
        /// The evaluated value is parsed as a double and truncated to an int, so a fractional
        /// amount loses its decimals instead of being rejected.
        /// </summary>
        [GrapeCity.Forguncy.Plugin.FormulaProperty, System.ComponentModel.DisplayName("标价金额"),
            System.ComponentModel.Description("订单总金额，单位为分，只能为整数,示例：88"),
            System.ComponentModel.DataAnnotations.Required]
        public object total_fee { get; set; }

        [GrapeCity.Forguncy.Plugin.FormulaProperty, System.ComponentModel.DisplayName("终端IP"),
            System.ComponentModel.Description("支持IPV4和IPV6两种格式的IP地址。用户的客户端IP，示例：123.12.12.123"),
            System.ComponentModel.DataAnnotations.Required]
        public object spbill_create_ip { get; set; }

        /// <summary>
        /// Holds only a server command name. ExecuteAsync builds the callback URL as AppBaseUrl +
        /// "ServerCommand/" + name, so the name must be a server command in the same app that
        /// handles the payment notification.
        /// </summary>
        [GrapeCity.Forguncy.Plugin.FormulaProperty, System.ComponentModel.DisplayName("通知地址"),
            System.ComponentModel.Description("异步接收微信支付结果通知的回调服务器命令名"),
            System.ComponentModel.DataAnnotations.Required]
        public object notify_url_server_command_name { get; set; }


        public async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext)
        {
            try
            {
                //1、配置账号信息
                Register.RegisterCO2NET();
                //应用Id，微信公众账号的appid
                string app_id = dataContext.EvaluateFormula(appid)?.ToString();
                //商户id
                string _mch_id = dataContext.EvaluateFormula(mch_id)?.ToString();
                //商品描述
                string _body = dataContext.EvaluateFormula(body)?.ToString();
                //附加数据
                string _attach = dataContext.EvaluateFormula(attach)?.ToString();
                //订单编号
                string _out_trade_no = dataContext.EvaluateFormula(out_trade_no)?.ToString();
                //商品总金额
                string total_fee_string = dataContext.EvaluateFormula(total_fee)?.ToString();
                int _total_fee;
                try
                {
                    // Example: "88.9" parses to 88.9 and becomes 88 fen. For "abc", or a null
                    // value when the formula is empty, Parse throws, and the catch turns that into
                    // ErrCode 1 naming the bad value.
                    _total_fee = (int)double.Parse(total_fee_string);
                }
                catch
                {
                    return new ExecuteResult { ErrCode = 1, Message = total_fee_string + " 不是一个有效的数字" };
                }
                //终端ip
                string _spbill_create_ip = dataContext.EvaluateFormula(spbill_create_ip)?.ToString();
                //通知地址
                string _notify_url = dataContext.AppBaseUrl + "ServerCommand/" + dataContext.EvaluateFormula(notify_url_server_command_name)?.ToString();
                // The OpenId comes from the command's call parameters, not from a property, so the
                // caller must pass a parameter named OpenId for the JSAPI order.
                string _openid = dataContext.Parameters["OpenId"]?.ToString();
                //商户密钥
                string Key = dataContext.EvaluateFormula(key)?.ToString();

                // The fresh nonce goes only into the order request. The timestamp is used in the
                // JS signature and is sent back to the page alongside it.
                string nonceStr = TenPayV3Util.GetNoncestr();
                string timeStamp = TenPayV3Util.GetTimestamp();

                //3、统一下单
                var result = TenPayV3.Unifiedorder(new TenPayV3UnifiedorderRequestData(
                      app_id, _mch_id, _body, _out_trade_no, _total_fee, _spbill_create_ip, _notify_url, TenPayV3Type.JSAPI, _openid, Key, nonceStr, null, null, null, null, _attach), 10 * 1000);

                //5、创建JS支付
                //nonce_str这个参数只能用本次统一下单接口返回的nonce_str，不能再次调用获取隨机碼的 TenPayV3Util.GetNoncestr(),这样会出现package签名不一致问题。
                string paySign = TenPayV3.GetJsPaySign(app_id, timeStamp, result.nonce_str, $"prepay_id={ result.prepay_id }", Key, "MD5");
                //生成给网站手机端的JSON数据
                if (result.return_code == "SUCCESS" && result.result_code == "SUCCESS")
                {
                    // The page reads appId, timestamp, nonce_str, prepay_id and paySign to start
                    // the payment. timeStamp and result.nonce_str here must be the same values
                    // that were signed into paySign.
                    JObject jsResult = new JObject
                {
                    { "appId", app_id },
                    { "timestamp", timeStamp },
                    { "nonce_str", result.nonce_str },
                    { "prepay_id", result.prepay_id },
                    { "paySign", paySign },
                    { "ErrCode", 0 },
                    { "Message", result.return_msg }
                };
                    await dataContext.Context.Response.WriteAsync(jsResult.ToString());
                    // The JSON has already been written to the response, so the result is flagged
                    // so that it is not written there as well.
                    return new ExecuteResult { ErrCode = 0, AllowWriteResultToResponse = false };
                }
                else
                {
                    // The whole response object is serialized so its return and result codes and
                    // messages reach both the trace log and the caller. ErrCode 2 keeps a rejected
                    // order apart from the ErrCode 1 input errors.
                    string resultJson = JsonConvert.SerializeObject(result);
                    Trace.WriteLine("Error: " + resultJson);
                    return new ExecuteResult { ErrCode = 2, Message = resultJson };
                }
            }
            catch (Exception e)
            {
                // Any other exception, such as a failure or timeout in the order call (which is
                // given 10 * 1000 as its timeout), ends here as ErrCode 1 with only the exception
                // message.
                return new ExecuteResult { ErrCode = 1, Message = e.Message };
            }
        }
    }
}
