/*
 * Starts the PluginHost app for each test on a free loopback port, with its own copy of the
 * settings and command files inside a fresh temp folder that is also the upload folder. The static
 * constructor runs once and starts a second app for the outside APIs, then registers WebRequest
 * prefixes that redirect those addresses to it. Tests talk to the host through Client,
 * PostFormAsync, PostAsync and GetAsync. DisposeAsync stops the app and deletes the folder, so a
 * host must be disposed for cleanup to happen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Net;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json.Linq;
using OpenApis;
using PluginHost;

namespace Plugins.Tests
{
    /// <summary>
    /// The PluginHost app with its own commands.json and data.json, listening on a free loopback port, with a
    /// temp folder for files and uploads.
    /// </summary>
    public sealed class TestHost : IAsyncDisposable
    {
        private readonly WebApplication _app;

        /// <summary>
        /// The outside APIs' stand-ins, served once for the whole test run; the redirects point there before any
        /// host registers its own.
        /// </summary>
        static TestHost()
        {
            // The content root is the test output folder, so the configuration, including the
            // BaiduAiClients section, is read from the appsettings there.
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions { ContentRootPath = AppContext.BaseDirectory });
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            var openApis = builder.Build();
            openApis.MapDingTalkOpenApi("/dingtalk/");
            openApis.MapBaiduAiOpenApi("/baidu/", builder.Configuration.GetSection("BaiduAiClients").Get<Dictionary<string, string>>());
            // The wait blocks because a static constructor can't await, and the server must be
            // listening before the prefixes point at it.
            openApis.StartAsync().GetAwaiter().GetResult();
            var url = openApis.Urls.First();
            // WebRequest.Create for any address under this prefix now goes through
            // RedirectWebRequestCreate, with the local app's "/dingtalk/" path as its target.
            WebRequest.RegisterPrefix("https://oapi.dingtalk.com/", new RedirectWebRequestCreate("https://oapi.dingtalk.com/", url + "/dingtalk/"));
            WebRequest.RegisterPrefix("https://aip.baidubce.com/", new RedirectWebRequestCreate("https://aip.baidubce.com/", url + "/baidu/"));
        }

        private TestHost(WebApplication app, string folder)
        {
            _app = app;
            Folder = folder;
            BaseUrl = app.Urls.First() + "/";
            // Automatic redirects are off so that tests can read redirect headers, and the
            // trailing "/" in BaseUrl lets relative paths like "ServerCommand/..." append to it.
            Client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(BaseUrl) };
        }

        public IServiceProvider Services => _app.Services;

        public string Folder { get; }

        public string BaseUrl { get; }

        public HttpClient Client { get; }

        public static Task<TestHost> StartAsync(params string[] settings) => StartAsync(null, settings);

        /// <summary>
        /// Starts the host with the commands of its commands.json and the given ones.
        /// </summary>
        public static async Task<TestHost> StartAsync(JObject commands, params string[] settings)
        {
            // Test files and uploads sit directly in this folder, while the app's files live in
            // its "host" subfolder, so names passed to PathOf never clash with config files.
            var folder = Path.Combine(Path.GetTempPath(), "plugins-tests-" + Guid.NewGuid().ToString("N"));
            var root = Path.Combine(folder, "host");
            Directory.CreateDirectory(root);
            foreach (var file in new[] { "appsettings.json", "data.json" })
            {
                File.Copy(Path.Combine(AppContext.BaseDirectory, file), Path.Combine(root, file));
            }
            var allCommands = JObject.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "commands.json")));
            // The given commands are merged over those read from the file, so a test command named
            // "Request" is added next to the file's commands.
            allCommands.Merge(commands);
            File.WriteAllText(Path.Combine(root, "commands.json"), allCommands.ToString());
            // settings come after the defaults, so they can add further configuration arguments.
            var args = new[] { "--urls=http://127.0.0.1:0", "--UploadFolder=" + folder }.Concat(settings).ToArray();
            // root is passed as the app's root, so the copied appsettings.json, data.json and
            // merged commands.json are the ones it uses.
            var app = PluginHostApp.Build(args, root);
            await app.StartAsync();
            return new TestHost(app, folder);
        }

        public string PathOf(string name) => Path.Combine(Folder, name);

        public Task<HttpResponseMessage> PostFormAsync(string command, params (string Name, string Value)[] form)
        {
            return Client.PostAsync("ServerCommand/" + command,
                new FormUrlEncodedContent(form.Select(f => new KeyValuePair<string, string>(f.Name, f.Value))));
        }

        public async Task<JObject> PostAsync(string command, params (string Name, string Value)[] form)
        {
            var response = await PostFormAsync(command, form);
            // Every answer is parsed as JSON, so a command that answers with something other than
            // JSON makes this throw.
            return JObject.Parse(await response.Content.ReadAsStringAsync());
        }

        public async Task<HttpResponseMessage> GetAsync(string command, string query)
        {
            return await Client.GetAsync("ServerCommand/" + command + query);
        }

        public async ValueTask DisposeAsync()
        {
            Client.Dispose();
            await _app.DisposeAsync();
            // The folder is deleted recursively only after the app is disposed, so the app has
            // stopped before its files are removed.
            Directory.Delete(Folder, true);
        }
    }
}
