// Stand-in for the Baidu AI open API (a cloud OCR service that cannot be reached here): the OAuth token endpoint for
// the registered API keys and the six OCR endpoints the parts call. An OCR answer is computed from the posted image
// read as text: each line "name:value" becomes a recognized field.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Routing;

namespace OpenApis
{
    public static class BaiduAiOpenApi
    {
        private static readonly ConcurrentDictionary<string, string> AccessTokens = new ConcurrentDictionary<string, string>();

        private static readonly string[] OcrEndpoints = { "idcard", "driving_license", "vehicle_license", "bankcard", "business_license", "vat_invoice" };

        public static void MapBaiduAiOpenApi(this IEndpointRouteBuilder endpoints, string prefix, IReadOnlyDictionary<string, string> clients)
        {
            endpoints.MapMethods(prefix + "oauth/2.0/token", new[] { "GET", "POST" }, (string client_id, string client_secret) =>
            {
                if (client_id == null || !clients.TryGetValue(client_id, out var secret) || secret != client_secret)
                {
                    return Results.Json(new { error = "invalid_client", error_description = "unknown client id or secret" }, statusCode: StatusCodes.Status401Unauthorized);
                }
                var token = Guid.NewGuid().ToString("N");
                AccessTokens[token] = client_id;
                // Tokens issued here never lapse and are kept in memory only, though the answer
                // states an expires_in; tokens from the real service expire after that many
                // seconds.
                return Results.Json(new { access_token = token, expires_in = 2592000, scope = "public brain_all_scope", session_key = "", refresh_token = "", session_secret = "" });
            });

            foreach (var endpoint in OcrEndpoints)
            {
                endpoints.MapPost(prefix + "rest/2.0/ocr/v1/" + endpoint, (HttpRequest request) => RecognizeAsync(request, endpoint));
            }
        }

        private static async Task<IResult> RecognizeAsync(HttpRequest request, string endpoint)
        {
            if (!AccessTokens.ContainsKey(request.Query["access_token"].ToString()))
            {
                return Error(110, "Access token invalid or no longer valid");
            }
            var form = await request.ReadFormAsync();
            string text;
            try
            {
                text = Encoding.UTF8.GetString(Convert.FromBase64String(form["image"].ToString()));
            }
            catch (FormatException)
            {
                return Error(216201, "image format error");
            }
            var fields = text.Split('\n').Select(line => line.Trim().Split(':', 2)).Where(parts => parts.Length == 2).ToList();
            if (fields.Count == 0)
            {
                return Error(216100, "invalid param: nothing recognized in image");
            }

            var answer = new JsonObject { ["log_id"] = Random.Shared.NextInt64(1, long.MaxValue) };
            if (endpoint == "bankcard")
            {
                answer["result"] = new JsonObject(fields.Select(f => KeyValuePair.Create(f[0], (JsonNode)f[1])));
            }
            else
            {
                answer["words_result_num"] = fields.Count;
                answer["words_result"] = new JsonObject(fields.Select(f => KeyValuePair.Create(f[0], (JsonNode)new JsonObject { ["words"] = f[1] })));
            }
            if (form["detect_direction"] == "true")
            {
                // Always 0 here when asked; the real service reports the rotation it detects in
                // the image.
                answer["direction"] = 0;
            }
            if (endpoint == "idcard")
            {
                // Always normal here, whereas the real service judges the image, for example
                // reporting a blurred one.
                answer["image_status"] = "normal";
                answer["id_card_side"] = form["id_card_side"].ToString();
            }
            return Results.Json(answer);
        }

        private static IResult Error(int errorCode, string errorMessage)
        {
            return Results.Json(new { error_code = errorCode, error_msg = errorMessage });
        }
    }
}
