/*
 * Wraps the DingTalk SNS HTTP calls and the cache entries used by the scan-code login.
 * DingTalkLoginCommand calls GetAccessToken, GetPersistentCode, GetSnsToken and GetUserInfo in
 * that order, feeding values from each result into the next URL or body. All four go through
 * Request, which returns a Result subclass whose errcode the caller checks. CreateState and
 * CheckState guard the redirect round trip with a one-time key held both in the cache service and
 * in a cookie. The token methods store, read and delete the CacheInfo that hands a DingTalk
 * profile from the login command to BindUserToDingTalkCommand.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Security;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.ServerApi;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;

namespace OpenDingTalkCommand
{
    class DingTalkHelper
    {
        private const string StateCookieName = "DingTalkLoginState";

        /// <summary>
        /// The app id and secret are evaluated from the command's formulas and concatenated into
        /// the query string. A null result concatenates as an empty string.
        /// </summary>
        public static GetAccessTokenResult GetAccessToken(IServerCommandExecuteContext dataContext,  string code, object appIDFormula, object appSecretFormula)
        {
            string appId = dataContext.EvaluateFormula(appIDFormula)?.ToString();
            string appSecret = dataContext.EvaluateFormula(appSecretFormula)?.ToString();

            string url = "https://oapi.dingtalk.com/sns/gettoken?appid=" + appId + "&appsecret=" + appSecret;
            return Request<GetAccessTokenResult>(url, null, false);
        }

        /// <summary>
        /// Exchanges the temporary code from the callback for an openid and a persistent code. The
        /// code is posted as JSON under tmp_auth_code.
        /// </summary>
        public static GetPersistentCodeResult GetPersistentCode(IServerCommandExecuteContext dataContext,  string code, string accessToken)
        {
            string url = "https://oapi.dingtalk.com/sns/get_persistent_code?access_token=" + accessToken;

            GetPersistentCodeRequest param = new GetPersistentCodeRequest()
            {
                tmp_auth_code = code
            };
            return Request<GetPersistentCodeResult>(url, param);
        }

        /// <summary>
        /// The openid and persistent code both come from GetPersistentCode. The access token goes
        /// in the query string, and the pair goes in the JSON body.
        /// </summary>
        public static GetSNSTokenResult GetSnsToken(IServerCommandExecuteContext dataContext, string openid, string persistent_code, string accessToken)
        {
            string url = "https://oapi.dingtalk.com/sns/get_sns_token?access_token=" + accessToken;

            GetSNSTokenRequest param = new GetSNSTokenRequest()
            {
                openid = openid,
                persistent_code = persistent_code
            };
            return Request<GetSNSTokenResult>(url, param);
        }

        /// <summary>
        /// Sends a GET with the SNS token in the query string. The returned user_info carries the
        /// unionid and nick that both commands store.
        /// </summary>
        public static UserInfoResult GetUserInfo(IServerCommandExecuteContext dataContext, string sns_token)
        {
            string url = "https://oapi.dingtalk.com/sns/getuserinfo?sns_token=" + sns_token;
            return Request<UserInfoResult>(url, null, false);
        }

        /// <summary>
        /// Sends one synchronous request and maps the reply onto T. A status other than 200 that
        /// GetResponse returns without throwing yields a new T instead. For example, 201 gives
        /// errcode 201 and errmsg Created, so callers handle HTTP and DingTalk errors through
        /// errcode alone.
        /// </summary>
        public static T Request<T>(string url, object param, bool post = true)
            where T : Result
        {
            // ServicePointManager is process-wide, so this protocol list applies to every later
            // HttpWebRequest in the process, not just this one.
            ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            HttpWebRequest httpWebRequest = WebRequest.Create(url) as HttpWebRequest;
            httpWebRequest.Method = post ? "POST" : "GET";
            httpWebRequest.Accept = "application/json";

            // Only POST requests get the JSON content type, and they get a UTF-8 body only when
            // param is non-null.
            if (post)
            {
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = "application/json; charset=utf-8";

                if (param != null)
                {
                    // Default-valued members are left out of the JSON, so a null openid, for
                    // example, is omitted rather than sent as null.
                    string postData = JsonConvert.SerializeObject(param, new JsonSerializerSettings
                    {
                        DefaultValueHandling = DefaultValueHandling.Ignore
                    });
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(postData);
                    using (Stream stream = httpWebRequest.GetRequestStream())
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }

            var response = httpWebRequest.GetResponse() as HttpWebResponse;
            if (response.StatusCode != HttpStatusCode.OK)
            {
                T ret = Activator.CreateInstance<T>();
                ret.errcode = (int)response.StatusCode;
                ret.errmsg = response.StatusCode.ToString();
                return ret;
            }

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                // Fields missing from the reply keep their defaults. A reply without errcode
                // therefore reads as errcode 0, which callers treat as success.
                return JsonConvert.DeserializeObject<T>(streamReader.ReadToEnd());
            }
        }

        internal static void CacheDingTalkUserToken(ICacheService cacheService, string guid, CacheInfo cacheInfo)
        {
            // The entry lives 20 minutes, which is the time the user has to open the link page and
            // complete BindUserToDingTalkCommand.
            cacheService.Add(guid, cacheInfo, TimeSpan.FromMinutes(20));
        }

        internal static CacheInfo GetUserFromDingTalkUserToken(ICacheService cacheService, string guid)
        {
            return cacheService.Get<CacheInfo>(guid); 
        }

        internal static void RemoveUserFromDingTalkUserToken(ICacheService cacheService, string guid)
        {
            // 用户绑定成功后，删除token
            cacheService.Remove(guid);
        }

        internal static string CreateState(ICacheService cacheService, HttpContext context)
        {
            string key = Guid.NewGuid().ToString();
            // The state maps to itself for 5 minutes; CheckState needs the stored value to equal
            // the key, and the state cookie of the browser that started the login to hold it.
            cacheService.Add(key, key, TimeSpan.FromMinutes(5));
            // The cookie lasts as long as the cache entry. HttpOnly hides it from script, Secure
            // follows the request scheme, and Lax lets it travel on the top-level redirect back
            // from DingTalk.
            context.Response.Cookies.Append(StateCookieName, key, new CookieOptions { HttpOnly = true, Secure = context.Request.IsHttps, SameSite = SameSiteMode.Lax, MaxAge = TimeSpan.FromMinutes(5) });
            return key;
        }

        internal static void CheckState(ICacheService cacheService, HttpContext context, string state)
        {
            var value = cacheService.Get(state);
            // A missing, expired or null state, or one that another browser started, throws. The
            // state is removed once it passes, so it can be used only once.
            if (!object.Equals(value, state) || context.Request.Cookies[StateCookieName] != state)
            {
                throw new Exception("状态码无效或超时");
            }
            cacheService.Remove(state);
        }
    }

    /// <summary>
    /// Carries what the bind step needs: the DingTalk profile, and the login command instance whose
    /// UnionidColumn and NickNameColumn decide where the profile is stored.
    /// </summary>
    class CacheInfo
    {
        public UserInfoResult UserInfo { get; set; }

        public DingTalkLoginCommand Command { get; set; }

    }
}
