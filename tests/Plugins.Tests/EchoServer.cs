/*
 * Runs a small ASP.NET Core app on a free loopback port, for tests to call as an outside HTTP
 * peer. StartAsync builds the app with five fixed routes, starts it and wraps it; BaseUrl is read
 * from the first bound url and ends in a slash, so route names can be appended directly. Disposing
 * the instance stops and disposes the app.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace Plugins.Tests
{
    /// <summary>
    /// A loopback HTTP peer: /echo answers with what it received, /text, /image (text lines), /file and /fail with fixed kinds of answer.
    /// </summary>
    public sealed class EchoServer : IAsyncDisposable
    {
        private readonly WebApplication _app;

        private EchoServer(WebApplication app)
        {
            _app = app;
            BaseUrl = app.Urls.First() + "/";
        }

        public string BaseUrl { get; }

        /// <summary>
        /// With https, the peer shows a self-signed certificate that no client trusts.
        /// </summary>
        public static async Task<EchoServer> StartAsync(bool https = false)
        {
            var builder = WebApplication.CreateBuilder();
            // Port 0 lets the operating system choose a free port, so several peers can run side
            // by side.
            builder.WebHost.UseUrls("http://127.0.0.1:0");
            if (https)
            {
                var request = new CertificateRequest("CN=127.0.0.1", RSA.Create(2048), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
                builder.WebHost.ConfigureKestrel(kestrel => kestrel.Listen(IPAddress.Loopback, 0, listen => listen.UseHttps(certificate)));
            }
            var app = builder.Build();
            app.Map("/echo", async context =>
            {
                var request = context.Request;
                // Sends back the method, query string, content type, Authorization and X-Custom
                // headers and the raw body as JSON, so a test can check exactly what a client
                // sent; missing headers come back as empty strings.
                var echo = new JObject
                {
                    ["method"] = request.Method,
                    ["query"] = request.QueryString.Value,
                    ["contentType"] = request.ContentType,
                    ["authorization"] = request.Headers.Authorization.ToString(),
                    ["custom"] = request.Headers["X-Custom"].ToString(),
                    ["body"] = await new StreamReader(request.Body).ReadToEndAsync()
                };
                context.Response.ContentType = "application/json";
                await context.Response.WriteAsync(echo.ToString());
            });
            app.Map("/text", context =>
            {
                context.Response.ContentType = "text/plain";
                return context.Response.WriteAsync("plain answer");
            });
            // Sets no content type and writes two lines of text.
            app.Map("/image", context => context.Response.WriteAsync("姓名:张三\n住址:北京市"));
            app.Map("/file", async context =>
            {
                context.Response.ContentType = "application/octet-stream";
                await context.Response.Body.WriteAsync(new byte[] { 1, 2, 3 });
            });
            // Status 400 with a short text body, for checking how callers handle an error status.
            app.Map("/fail", context =>
            {
                context.Response.StatusCode = StatusCodes.Status400BadRequest;
                return context.Response.WriteAsync("bad input");
            });
            await app.StartAsync();
            return new EchoServer(app);
        }

        public ValueTask DisposeAsync() => _app.DisposeAsync();
    }
}
