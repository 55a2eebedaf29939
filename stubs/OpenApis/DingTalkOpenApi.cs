// Stand-in for the DingTalk open API (a sign-in service that cannot be reached here): the four /sns calls of the
// QR-code login. A temporary code "id" or "id:nick" stands for the DingTalk user id (unionid "union_id", openid
// "open_id") with that nick; tokens and codes are issued here and checked when they come back.
using System;
using System.Collections.Concurrent;
using System.Text.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace OpenApis
{
    public static class DingTalkOpenApi
    {
        private static readonly ConcurrentDictionary<string, string> AccessTokens = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> PersistentCodes = new ConcurrentDictionary<string, string>();
        private static readonly ConcurrentDictionary<string, string> SnsTokens = new ConcurrentDictionary<string, string>();

        public record PersistentCodeRequest(string tmp_auth_code);

        public record SnsTokenRequest(string openid, string persistent_code);

        public static void MapDingTalkOpenApi(this IEndpointRouteBuilder endpoints, string prefix)
        {
            endpoints.MapGet(prefix + "sns/gettoken", (string appid, string appsecret) =>
            {
                // Any non-empty appid and appsecret get a token here; the real service rejects
                // unregistered credentials.
                if (string.IsNullOrEmpty(appid) || string.IsNullOrEmpty(appsecret))
                {
                    return Error(40001, "invalid appid or appsecret");
                }
                return Ok(new { access_token = Issue(AccessTokens, appid) });
            });

            endpoints.MapPost(prefix + "sns/get_persistent_code", (string access_token, PersistentCodeRequest request) =>
            {
                if (!AccessTokens.ContainsKey(access_token ?? ""))
                {
                    return Error(40014, "invalid access_token");
                }
                var code = request?.tmp_auth_code;
                if (string.IsNullOrEmpty(code))
                {
                    return Error(40078, "invalid tmp_auth_code");
                }
                // Any non-empty temporary code is accepted and the ids are derived from its text;
                // the real service accepts only codes it issued at the QR login.
                var id = code.Split(':')[0];
                return Ok(new { openid = "open_" + id, persistent_code = Issue(PersistentCodes, code), unionid = "union_" + id });
            });

            endpoints.MapPost(prefix + "sns/get_sns_token", (string access_token, SnsTokenRequest request) =>
            {
                if (!AccessTokens.ContainsKey(access_token ?? ""))
                {
                    return Error(40014, "invalid access_token");
                }
                if (!PersistentCodes.TryGetValue(request?.persistent_code ?? "", out var code) || request.openid != "open_" + code.Split(':')[0])
                {
                    return Error(40079, "invalid persistent_code or openid");
                }
                // This sns_token never lapses here despite the stated expires_in, unlike the real
                // one.
                return Ok(new { sns_token = Issue(SnsTokens, code), expires_in = 7200 });
            });

            endpoints.MapGet(prefix + "sns/getuserinfo", (string sns_token) =>
            {
                if (!SnsTokens.TryGetValue(sns_token ?? "", out var code))
                {
                    return Error(40080, "invalid sns_token");
                }
                var parts = code.Split(':', 2);
                var nick = parts.Length > 1 ? parts[1] : parts[0];
                return Ok(new { user_info = new { nick, openid = "open_" + parts[0], unionid = "union_" + parts[0], dingId = "ding_" + parts[0], maskedMobile = "138****0000" } });
            });
        }

        private static string Issue(ConcurrentDictionary<string, string> issued, string value)
        {
            var token = Guid.NewGuid().ToString("N");
            issued[token] = value;
            return token;
        }

        private static IResult Ok(object result)
        {
            var json = JsonSerializer.SerializeToNode(result).AsObject();
            json["errcode"] = 0;
            json["errmsg"] = "ok";
            return Results.Json(json);
        }

        private static IResult Error(int errcode, string errmsg)
        {
            return Results.Json(new { errcode, errmsg });
        }
    }
}
