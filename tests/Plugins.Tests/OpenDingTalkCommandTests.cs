/*
 * Runs the DingTalk login and bind commands over HTTP on a test host and reads each step's
 * redirect Location. A login takes two requests: the first redirects to the QR code page with a
 * state kept in the cache service, and the callback sends that state back with a temporary code.
 * The tests cover creating or updating a user, link mode, which either signs in a linked user or
 * keeps the identity under a cached token for the bind page, binding with a user name and
 * password, the errors of each step, and which settings the designer shows.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.ServerApi;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using OpenDingTalkCommand;
using Xunit;

namespace Plugins.Tests
{
    public class OpenDingTalkCommandTests
    {
        /// <summary>
        /// Reads the user from the host's IUserInfos service, so assertions see what the commands
        /// stored.
        /// </summary>
        private static GrapeCity.Forguncy.ServerApi.UserInfo User(TestHost host, string userName) => host.Services.GetRequiredService<IUserInfos>().GetUserInfo(userName);

        /// <summary>
        /// The first step of a login, then the callback with the state it issued and the given temporary code.
        /// </summary>
        private static async Task<HttpResponseMessage> LoginAsync(TestHost host, string command, string code)
        {
            var first = await host.GetAsync(command, "");
            // The callback has to carry the state from this redirect, because a state the host did
            // not issue is refused (see LoginErrors).
            var state = HttpUtility.ParseQueryString(first.Headers.Location.Query)["state"];
            // Codes such as carol:Carol are expected to give the user union_carol with the part
            // after the colon as its name.
            return await host.GetAsync(command, $"?code={code}&state={state}");
        }

        private static Task<JObject> BindAsync(TestHost host, string command, string token, string userName, string password)
        {
            return host.PostAsync(command, ("DingTalkUserToken", token), ("UserName", userName), ("Password", password));
        }

        private static async Task<string> BindTokenAsync(TestHost host, string code)
        {
            var answer = await LoginAsync(host, "DingTalkLoginToExistingUser", code);
            // An unlinked identity is sent to the bind page, and the bind token is read from that
            // redirect's query.
            return HttpUtility.ParseQueryString(answer.Headers.Location.Query)["DingTalkUserToken"];
        }

        [Fact]
        public async Task LoginFirstRedirectsToTheQrCodePageWithAStateAndTheCallback()
        {
            await using var host = await TestHost.StartAsync();

            // page=home is expected to be kept in the callback address sent to the QR code page.
            var answer = await host.GetAsync("DingTalkLogin", "?page=home");

            var location = answer.Headers.Location;
            var query = HttpUtility.ParseQueryString(location.Query);
            Assert.Equal(HttpStatusCode.Redirect, answer.StatusCode);
            Assert.Equal("https://oapi.dingtalk.com/connect/qrconnect", location.GetLeftPart(UriPartial.Path));
            Assert.Equal("dingoa-demo-app", query["appid"]);
            Assert.Equal(host.BaseUrl + "ServerCommand/DingTalkLogin?page=home", query["redirect_uri"]);
            // The state is cached under itself, so the callback can check it with a single lookup.
            Assert.Equal(query["state"], host.Services.GetRequiredService<ICacheService>().Get(query["state"]));
        }

        [Fact]
        public async Task LoginCallbackCreatesOrUpdatesTheUserAndSignsIn()
        {
            await using var host = await TestHost.StartAsync();

            var first = await LoginAsync(host, "DingTalkLogin", "carol:Carol");
            // The second login uses the same id with a new name, so the same user union_carol is
            // expected, now with the newer full name; both logins redirect to the site root with a
            // sign-in cookie.
            var again = await LoginAsync(host, "DingTalkLogin", "carol:Caroline");

            Assert.Equal(host.BaseUrl, first.Headers.Location.ToString());
            Assert.Contains(first.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.Cookies="));
            Assert.Equal(host.BaseUrl, again.Headers.Location.ToString());
            Assert.Equal("Caroline", User(host, "union_carol").FullName);
        }

        [Fact]
        public async Task LinkModeSignsInALinkedUserAndSendsOthersToTheBindPage()
        {
            await using var host = await TestHost.StartAsync();

            // bob is expected to be linked already on this host, so only dave goes to the bind
            // page, with a cached token and no sign-in cookie.
            var linked = await LoginAsync(host, "DingTalkLoginToExistingUser", "bob");
            var unlinked = await LoginAsync(host, "DingTalkLoginToExistingUser", "dave:Dave");

            Assert.Equal(host.BaseUrl, linked.Headers.Location.ToString());
            Assert.Contains(linked.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.Cookies="));
            var location = unlinked.Headers.Location.ToString();
            Assert.StartsWith(host.BaseUrl + "BindDingTalkUser?DingTalkUserToken=", location);
            Assert.True(host.Services.GetRequiredService<ICacheService>().Exists(HttpUtility.ParseQueryString(new Uri(location).Query)["DingTalkUserToken"]));
            Assert.False(unlinked.Headers.Contains("Set-Cookie"));
        }

        [Fact]
        public async Task BindSavesTheIdentityOnTheUserSignsInAndRemovesTheToken()
        {
            await using var host = await TestHost.StartAsync();
            var token = await BindTokenAsync(host, "dave:Dave");

            // Binding dave to alice with her password stores the union id and the nick in her
            // DingTalkUnionId and DingTalkNick properties and leaves her full name as Alice. The
            // token is then removed, and a new login with the same code signs in at once.
            var answer = await host.PostFormAsync("BindUserToDingTalk", ("DingTalkUserToken", token), ("UserName", "alice"), ("Password", "alice-pass"));
            var relogin = await LoginAsync(host, "DingTalkLoginToExistingUser", "dave:Dave");

            Assert.Equal(0, (int)JObject.Parse(await answer.Content.ReadAsStringAsync())["ErrCode"]);
            Assert.Contains(answer.Headers.GetValues("Set-Cookie"), c => c.StartsWith(".AspNetCore.Cookies="));
            Assert.Equal("union_dave", User(host, "alice").GetPropertyValue("DingTalkUnionId"));
            Assert.Equal("Dave", User(host, "alice").GetPropertyValue("DingTalkNick"));
            Assert.Equal("Alice", User(host, "alice").FullName);
            Assert.False(host.Services.GetRequiredService<ICacheService>().Exists(token));
            Assert.Equal(host.BaseUrl, relogin.Headers.Location.ToString());
        }

        [Fact]
        public async Task BindWithoutANickColumnPutsTheNickIntoTheFullName()
        {
            // A link-mode command with a union id column but no nick column; binding with it is
            // expected to write the nick into the user's full name instead.
            var commands = JObject.Parse(@"{ 'LinkWithoutNick': { '$type': 'OpenDingTalkCommand.DingTalkLoginCommand, OpenDingTalkCommand',
                'AppId': 'app', 'AppSecret': 'secret', 'LoginMode': 'RelativeToUser', 'RelativeUserPageName': 'Bind', 'UnionidColumn': 'DingTalkUnionId' } }");
            await using var host = await TestHost.StartAsync(commands);
            var first = await LoginAsync(host, "LinkWithoutNick", "erin:Erin");
            var token = HttpUtility.ParseQueryString(first.Headers.Location.Query)["DingTalkUserToken"];

            await BindAsync(host, "BindUserToDingTalk", token, "alice", "alice-pass");

            Assert.Equal("Erin", User(host, "alice").FullName);
            Assert.Equal("union_erin", User(host, "alice").GetPropertyValue("DingTalkUnionId"));
        }

        [Fact]
        public async Task BindRejectsAMissingTokenOrUserNameABadPasswordAndAnUnknownToken()
        {
            await using var host = await TestHost.StartAsync();
            var token = await BindTokenAsync(host, "dave:Dave");

            // The first two calls each leave out one field. The error codes are 1 for no token, 2
            // for no user name and 3 for both a wrong password and an unknown token, each with its
            // own message.
            var noToken = await host.PostAsync("BindUserToDingTalk", ("UserName", "alice"), ("Password", "alice-pass"));
            var noUser = await host.PostAsync("BindUserToDingTalk", ("DingTalkUserToken", token), ("Password", "alice-pass"));
            var badPassword = await BindAsync(host, "BindUserToDingTalk", token, "alice", "wrong");
            var unknownToken = await BindAsync(host, "BindUserToDingTalk", "no-such-token", "alice", "alice-pass");

            Assert.Equal((1, "关联用户Token值为空"), ((int)noToken["ErrCode"], (string)noToken["Message"]));
            Assert.Equal((2, "用户名为空"), ((int)noUser["ErrCode"], (string)noUser["Message"]));
            Assert.Equal((3, "用户名或密码不正确"), ((int)badPassword["ErrCode"], (string)badPassword["Message"]));
            Assert.Equal((3, "关联用户Token无效或超时"), ((int)unknownToken["ErrCode"], (string)unknownToken["Message"]));
            // A failed bind leaves the token in the cache.
            Assert.True(host.Services.GetRequiredService<ICacheService>().Exists(token));
        }

        [Fact]
        public async Task LoginErrors()
        {
            var commands = JObject.Parse(@"{ 'NoSecret': { '$type': 'OpenDingTalkCommand.DingTalkLoginCommand, OpenDingTalkCommand', 'AppId': 'app' } }");
            await using var host = await TestHost.StartAsync(commands);
            // A second host in Windows authentication mode, where the login command is expected to
            // refuse to run.
            await using var windowsHost = await TestHost.StartAsync("--AuthenticationMode=Windows");

            var windows = JObject.Parse(await (await windowsHost.GetAsync("DingTalkLogin", "")).Content.ReadAsStringAsync());
            var badState = JObject.Parse(await (await host.GetAsync("DingTalkLogin", "?code=carol&state=made-up")).Content.ReadAsStringAsync());
            var dingTalkError = JObject.Parse(await (await LoginAsync(host, "NoSecret", "carol")).Content.ReadAsStringAsync());
            // An empty temporary code is expected to come back with error 40078.
            var emptyCode = JObject.Parse(await (await LoginAsync(host, "DingTalkLogin", "")).Content.ReadAsStringAsync());
            var state = HttpUtility.ParseQueryString((await host.GetAsync("DingTalkLogin", "")).Headers.Location.Query)["state"];
            // A separate client with its own cookie store stands for another browser. A fresh
            // state is refused there, but not used up: it still redirects in the client that
            // started the login, and is refused when sent a third time. So a state works only in
            // its own browser, and only once.
            using var otherBrowser = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false }) { BaseAddress = new Uri(host.BaseUrl) };
            var inOtherBrowser = await (await otherBrowser.GetAsync($"ServerCommand/DingTalkLogin?code=carol&state={state}")).Content.ReadAsStringAsync();
            var inOwnBrowser = await host.GetAsync("DingTalkLogin", $"?code=carol&state={state}");
            var usedAgain = await (await host.GetAsync("DingTalkLogin", $"?code=carol&state={state}")).Content.ReadAsStringAsync();

            Assert.Equal("钉钉扫码登陆命令只支持普通认证模式。", (string)windows["Message"]);
            Assert.Equal("状态码无效或超时", (string)badState["Message"]);
            Assert.Equal((40001, "invalid appid or appsecret"), ((int)dingTalkError["ErrCode"], (string)dingTalkError["Message"]));
            Assert.Equal(40078, (int)emptyCode["ErrCode"]);
            Assert.Contains("状态码无效或超时", inOtherBrowser);
            Assert.Equal(HttpStatusCode.Redirect, inOwnBrowser.StatusCode);
            Assert.Contains("状态码无效或超时", usedAgain);
        }

        [Fact]
        public void TheDesignerHidesTheLinkSettingsInCreateUserMode()
        {
            var create = new DingTalkLoginCommand { LoginMode = CreateUserMode.CreateNewUser };
            var link = new DingTalkLoginCommand { LoginMode = CreateUserMode.RelativeToUser };
            var linkSettings = new[] { nameof(DingTalkLoginCommand.RelativeUserPageName), nameof(DingTalkLoginCommand.UnionidColumn), nameof(DingTalkLoginCommand.NickNameColumn) };

            // The three link settings are hidden in create-user mode and shown in link mode, while
            // AppId shows in both.
            Assert.All(linkSettings, p => Assert.False(create.GetDesignerPropertyVisible(p, CommandScope.ExecutableInServer)));
            Assert.All(linkSettings, p => Assert.True(link.GetDesignerPropertyVisible(p, CommandScope.ExecutableInServer)));
            Assert.True(create.GetDesignerPropertyVisible(nameof(DingTalkLoginCommand.AppId), CommandScope.ExecutableInServer));
        }
    }
}
