// The start: a short web app that does the host web server's part for the plug-ins and no more. It runs the
// server commands named in commands.json, the server API classes of the loaded parts and the plug-in download
// route, with in-memory stand-ins for the host's cache, users, tables and uploaded files (Services.cs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.ServerApi;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using OpenApis;
using ServerDesignerCommon.Services;

namespace PluginHost
{
    public static class PluginHostApp
    {
        /// <summary>
        /// Reads commands.json and data.json from the content root while building, so a missing or
        /// malformed file fails startup; a null contentRoot keeps the builder's default root.
        /// </summary>
        public static WebApplication Build(string[] args, string contentRoot = null)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { Args = args, ContentRootPath = contentRoot });
            var root = builder.Environment.ContentRootPath;
            var config = builder.Configuration;

            // Auto type handling lets each entry's $type choose the concrete Command subclass; the
            // key is the name used in the /ServerCommand route.
            var commands = JsonConvert.DeserializeObject<Dictionary<string, Command>>(
                File.ReadAllText(Path.Combine(root, "commands.json")),
                new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
            var data = JObject.Parse(File.ReadAllText(Path.Combine(root, "data.json")));
            // Without an AuthenticationMode setting the mode is Forms; a value that is no AuthMode
            // name throws here.
            var authMode = Enum.Parse<AuthMode>(config["AuthenticationMode"] ?? nameof(AuthMode.Forms));

            builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme).AddCookie();
            // Each service is a single instance for the whole app, so every request shares the
            // same cache, users, tables and uploads.
            builder.Services.AddSingleton<ICacheService>(new MemoryCacheService());
            builder.Services.AddSingleton<IUserInfos>(new UserStore((JArray)data["Users"], authMode));
            builder.Services.AddSingleton<IDataAccess>(new TableStore((JObject)data["Tables"]));
            builder.Services.AddSingleton<IServerFileService>(
                new UploadFileService(Path.Combine(root, config["UploadFolder"] ?? "uploads")));

            foreach (var redirect in config.GetSection("OutsideApis").GetChildren())
            {
                // Each OutsideApis entry registers its From address as a WebRequest prefix, so
                // WebRequest.Create for a URI starting with it goes through
                // RedirectWebRequestCreate.
                WebRequest.RegisterPrefix(redirect["From"], new RedirectWebRequestCreate(redirect["From"], redirect["To"]));
            }

            var app = builder.Build();
            // Types are keyed by simple name, so two API classes with one name in different
            // assemblies make ToDictionary throw.
            var apiTypes = (config.GetSection("ServerApiAssemblies").Get<string[]>() ?? new string[0])
                .SelectMany(name => Assembly.Load(name).GetExportedTypes())
                .Where(t => t.IsSubclassOf(typeof(ForguncyApi)) && !t.IsAbstract)
                .ToDictionary(t => t.Name);

            app.MapMethods("/ServerCommand/{name}", new[] { "GET", "POST" }, (HttpContext context, string name) =>
                commands.TryGetValue(name, out var command)
                    ? RunCommandAsync(context, name, command)
                    : WriteStatusAsync(context, StatusCodes.Status404NotFound));

            // An unknown class maps to null, which CallServerApiAsync answers with 404.
            app.MapMethods("/ServerApi/{className}/{methodName}", new[] { "GET", "POST" }, (HttpContext context, string className, string methodName) =>
                CallServerApiAsync(context, apiTypes.GetValueOrDefault(className), methodName));

            app.MapDingTalkOpenApi("/dingtalk/");
            app.MapBaiduAiOpenApi("/baidu/", config.GetSection("BaiduAiClients").Get<Dictionary<string, string>>() ?? new Dictionary<string, string>());

            app.MapGet("/DownloadFile/DownloadForPlugin", async (HttpContext context, string guid, string fileName) =>
            {
                // The cache entry under guid must hold the file path as a string; any other value,
                // no entry, or a file that no longer exists gives 404.
                var path = context.RequestServices.GetRequiredService<ICacheService>().Get(guid) as string;
                if (path == null || !File.Exists(path))
                {
                    await WriteStatusAsync(context, StatusCodes.Status404NotFound);
                    return;
                }
                // The filename* form carries the name percent-encoded as UTF-8, so non-ASCII names
                // survive; without a fileName the file's own name is used.
                context.Response.Headers["Content-Disposition"] = "attachment; filename*=utf-8''" + Uri.EscapeDataString(fileName ?? Path.GetFileName(path));
                context.Response.ContentType = "application/octet-stream";
                await context.Response.SendFileAsync(path);
            });

            return app;
        }

        private static async Task RunCommandAsync(HttpContext context, string name, Command command)
        {
            // Parameters are read outside the try, so a body that is not valid JSON escapes this
            // method instead of becoming the 500 result below.
            var executeContext = new ServerCommandContext(context, name, await ReadParametersAsync(context.Request));
            ExecuteResult result;
            try
            {
                // The async interface is checked first; a command implementing neither fails the
                // cast, and the catch turns that into a 500 result.
                if (command is ICommandExecutableInServerSideAsync asyncCommand)
                {
                    result = await asyncCommand.ExecuteAsync(executeContext);
                }
                else
                {
                    result = ((ICommandExecutableInServerSide)command).Execute(executeContext);
                }
            }
            catch (Exception e)
            {
                context.Response.StatusCode = StatusCodes.Status500InternalServerError;
                result = new ExecuteResult { ErrCode = StatusCodes.Status500InternalServerError, Message = e.Message };
            }

            // The log category is the command name, and the command's Log text is written even
            // after a failure.
            context.RequestServices.GetRequiredService<ILoggerFactory>().CreateLogger(name).LogInformation("{Log}", executeContext.Log);
            // A body is written only when the result allows it; it echoes ErrCode, Message and
            // every parameter, including those the command set, with streams passed through
            // StreamJsonConverter.
            if (result.AllowWriteResultToResponse)
            {
                context.Response.ContentType = "application/json; charset=utf-8";
                await context.Response.WriteAsync(JsonConvert.SerializeObject(
                    new { result.ErrCode, result.Message, Parameters = executeContext.Parameters }, new StreamJsonConverter()));
            }
        }

        /// <summary>
        /// The request's parameters: query string, form fields (an uploaded file becomes a stream) and the
        /// properties of a JSON object body.
        /// </summary>
        private static async Task<ParameterDictionary> ReadParametersAsync(HttpRequest request)
        {
            var parameters = new ParameterDictionary();
            // Query values come first, so a form or JSON field of the same name replaces them; a
            // repeated key becomes one comma-joined string.
            foreach (var item in request.Query)
            {
                parameters[item.Key] = item.Value.ToString();
            }
            if (request.HasFormContentType)
            {
                var form = await request.ReadFormAsync();
                foreach (var item in form)
                {
                    parameters[item.Key] = item.Value.ToString();
                }
                // Files are added after the fields, so a file input replaces a field of the same
                // name with an open stream.
                foreach (var file in form.Files)
                {
                    parameters[file.Name] = file.OpenReadStream();
                }
            }
            else if (request.ContentType?.Contains("json") == true)
            {
                // Any content type containing json is read whole; an array or plain value body
                // adds nothing, and text that is not JSON throws.
                var body = await new StreamReader(request.Body).ReadToEndAsync();
                if (JToken.Parse(body) is JObject json)
                {
                    foreach (var property in json.Properties())
                    {
                        parameters[property.Name] = ToPlainValue(property.Value);
                    }
                }
            }
            return parameters;
        }

        private static object ToPlainValue(JToken token)
        {
            // Converts recursively: {"a":[1,{"b":null}]} gives a dictionary whose a is a list of
            // the long 1 and a dictionary with b set to null.
            switch (token)
            {
                case JObject obj:
                    return obj.Properties().ToDictionary(p => p.Name, p => ToPlainValue(p.Value));
                case JArray array:
                    return array.Select(ToPlainValue).ToList();
                default:
                    return ((JValue)token).Value;
            }
        }

        private static async Task CallServerApiAsync(HttpContext context, Type apiType, string methodName)
        {
            // Only public instance methods are found, by exact name; a null type or no such method
            // gives 404.
            var method = apiType?.GetMethod(methodName, BindingFlags.Public | BindingFlags.Instance);
            if (method == null)
            {
                await WriteStatusAsync(context, StatusCodes.Status404NotFound);
                return;
            }
            // Post wins when both attributes are present, and a method with neither has no allowed
            // verb, so every request to it gets 405.
            var allowed = method.IsDefined(typeof(PostAttribute)) ? "POST" : method.IsDefined(typeof(GetAttribute)) ? "GET" : null;
            if (allowed != context.Request.Method)
            {
                await WriteStatusAsync(context, StatusCodes.Status405MethodNotAllowed);
                return;
            }

            // A new API object is made per request and given the request and the shared data and
            // user services before the call.
            var api = (ForguncyApi)Activator.CreateInstance(apiType);
            api.Context = context;
            api.DataAccess = context.RequestServices.GetRequiredService<IDataAccess>();
            api.UserInfos = context.RequestServices.GetRequiredService<IUserInfos>();
            // The method is called with no arguments; a returned Task is awaited and any other
            // return value is dropped, so the method writes its own response.
            if (method.Invoke(api, null) is Task task)
            {
                await task;
            }
        }

        private static Task WriteStatusAsync(HttpContext context, int statusCode)
        {
            context.Response.StatusCode = statusCode;
            return Task.CompletedTask;
        }
    }

    /// <summary>
    /// Sends requests for an outside API base to the address configured for it (the local stand-in).
    /// </summary>
    public class RedirectWebRequestCreate : IWebRequestCreate
    {
        private readonly string _from;
        private readonly string _to;

        public RedirectWebRequestCreate(string from, string to)
        {
            _from = from;
            _to = to;
        }

        public WebRequest Create(Uri uri)
        {
            // Swaps the From part for To and keeps the rest: with From "A/" and To "B/", a request
            // for "A/x?y=1" goes to "B/x?y=1". The cut by length expects AbsoluteUri to begin with
            // the registered From text.
            return WebRequest.CreateHttp(_to + uri.AbsoluteUri.Substring(_from.Length));
        }
    }

    /// <summary>
    /// Writes a stream parameter as its content in base64.
    /// </summary>
    internal class StreamJsonConverter : JsonConverter<Stream>
    {
        public override void WriteJson(JsonWriter writer, Stream value, JsonSerializer serializer)
        {
            var buffer = new MemoryStream();
            // The stream is copied from its current position to the end, and Json.NET writes the
            // byte array as a base64 string.
            value.CopyTo(buffer);
            writer.WriteValue(buffer.ToArray());
        }

        public override Stream ReadJson(JsonReader reader, Type objectType, Stream existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            // Only writing is supported; reading a stream back from JSON throws.
            throw new NotSupportedException();
        }
    }
}
