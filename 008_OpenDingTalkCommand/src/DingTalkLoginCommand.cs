/*
 * Runs as a server command that is hit twice at the same URL. Without a code parameter, it creates
 * a state key and redirects the browser to the DingTalk QR login page, with a redirect_uri
 * pointing back at this command and its query string. On the callback with code and state, it
 * checks the state and then walks the four DingTalk calls in DingTalkHelper to get the unionid and
 * nickname. In CreateNewUser mode the unionid itself becomes the user name. Otherwise, a user
 * already holding the unionid in UnionidColumn is logged in. If no user holds it, the profile is
 * cached and the browser goes to RelativeUserPageName with the cache key in DingTalkUserToken.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using System.Web;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using GrapeCity.Forguncy.ServerApi;

namespace OpenDingTalkCommand
{
    [Icon("pack://application:,,,/OpenDingTalkCommand;component/Resources/Icon.png")]
    [ResourcesCategory("Command_Category_DingTalk")]
    public class DingTalkLoginCommand : Command, ICommandExecutableInServerSideAsync
    {
        public override string ToString() => "钉钉扫码登录";

        public override CommandScope GetCommandScope()
        {
            return CommandScope.ExecutableInServer;
        }

        [FormulaProperty]
        [DefaultValue(null)]
        [Required]
        public object AppId { get; set; }

        [FormulaProperty]
        [DefaultValue(null)]
        [Required]
        public object AppSecret { get; set; }

        /// <summary>
        /// Chooses between the two first-login paths in ProcessLoginAsync. Setting it to
        /// CreateNewUser also hides the three link properties in the designer.
        /// </summary>
        [DefaultValue(CreateUserMode.CreateNewUser)]
        [DisplayName("首次登录模式")]
        public CreateUserMode LoginMode { get; set; }

        [DefaultValue(null)]
        [Required]
        [DisplayName("关联用户页面名")]
        public string RelativeUserPageName { get; set; }

        /// <summary>
        /// Names the extended user property that holds the unionid. FindUserByUnionId searches this
        /// property, and BindUserToDingTalkCommand writes to it.
        /// </summary>
        [DefaultValue(null)]
        [Required]
        [DisplayName("保存Unionid到属性")]
        public string UnionidColumn { get; set; }

        [DefaultValue(null)]
        [DisplayName("昵称到属性")]
        [Description("如果留空表示保存昵称到内建的全名属性中")]
        public string NickNameColumn { get; set; }

        /// <summary>
        /// Whether a code parameter is present decides which pass runs. If a code arrives without a
        /// valid state, CheckState throws before any DingTalk call is made.
        /// </summary>
        public async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext)
        {
            // Returns a plain message without setting ErrCode when the app does not use Forms
            // authentication.
            if (dataContext.UserInfos.AuthenticationMode != GrapeCity.Forguncy.ServerApi.AuthMode.Forms)
            {
                return new ExecuteResult
                {
                    Message = "钉钉扫码登陆命令只支持普通认证模式。"
                };
            }

            string code = null;
            if (dataContext.Parameters.ContainsKey("code"))
            {
                code = dataContext.Parameters["code"].ToString();

                string state = dataContext.Parameters["state"]?.ToString();
                // Checking the state consumes it, so reloading the callback URL throws from
                // CheckState.
                DingTalkHelper.CheckState(dataContext.CacheService, dataContext.Context, state);
            }

            string baseUrl = dataContext.AppBaseUrl;
            if (code != null)
            {
                // 第二阶段：收到钉钉回调，创建或加载用户
                return await ProcessLoginAsync(dataContext, code, baseUrl);
            }

            // 第一阶段：重定向用户到钉钉平台
            string redirectUrl = baseUrl + "ServerCommand/" + dataContext.CurrentServerCommandName;
            // Appending the current query string lets the callback reach this command with the
            // same parameters, plus the code and state that DingTalk adds.
            if (dataContext.Context.Request.QueryString.HasValue)
            {
                redirectUrl += dataContext.Context.Request.QueryString.Value;
            }

            // https://ding-doc.dingtalk.com/doc#/isv/login

            redirectUrl = HttpUtility.UrlEncode(redirectUrl);
            string appId = dataContext.EvaluateFormula(AppId)?.ToString();
            string key = DingTalkHelper.CreateState(dataContext.CacheService, dataContext.Context);

            // The callback URL was URL-encoded above so that its own separators stay inside
            // redirect_uri. For example, ? becomes %3f and & becomes %26.
            string redirect = "https://oapi.dingtalk.com/connect/qrconnect?appid=" + appId 
                + "&response_type=code&scope=snsapi_login&state=" + key + "&redirect_uri=" + redirectUrl;
            dataContext.Context.Response.Redirect(redirect);

            // Setting AllowWriteResultToResponse to false leaves the redirect as the response.
            return new ExecuteResult { AllowWriteResultToResponse = false };
        }

        /// <summary>
        /// Each DingTalk step returns at the first non-zero errcode, passing that code and its
        /// errmsg back as the command result. The access token from the first step is reused in the
        /// second and third calls.
        /// </summary>
        private async Task<ExecuteResult> ProcessLoginAsync(IServerCommandExecuteContext dataContext, string code, string baseUrl)
        {
            GetAccessTokenResult accessResult = DingTalkHelper.GetAccessToken(dataContext, code, this.AppId, this.AppSecret);
            if (accessResult.errcode != 0)
            {
                return CreateErrorExecuteResult(accessResult);
            }

            GetPersistentCodeResult persistentResult = DingTalkHelper.GetPersistentCode(dataContext, code, accessResult.access_token);
            if (persistentResult.errcode != 0)
            {
                return CreateErrorExecuteResult(persistentResult);
            }

            GetSNSTokenResult snsResult = DingTalkHelper.GetSnsToken(dataContext, persistentResult.openid, persistentResult.persistent_code, accessResult.access_token);
            if (snsResult.errcode != 0)
            {
                return CreateErrorExecuteResult(snsResult);
            }

            UserInfoResult userInfoResult = DingTalkHelper.GetUserInfo(dataContext, snsResult.sns_token);
            if (userInfoResult.errcode != 0)
            {
                return CreateErrorExecuteResult(userInfoResult);
            }

            // In this mode the unionid is the user name. The user is created or refreshed, logged
            // in by unionid, and sent to the app root.
            if (this.LoginMode == CreateUserMode.CreateNewUser)
            {
                await CreateOrUpdateUserAsync(dataContext.UserInfos, userInfoResult.user_info);
                await dataContext.UserInfos.LoginAsync(dataContext.Context, userInfoResult.user_info.unionid, true);

                dataContext.Context.Response.Redirect(baseUrl);
                return new ExecuteResult { AllowWriteResultToResponse = false };
            }

            string userName = FindUserByUnionId(dataContext, userInfoResult.user_info.unionid); //获得一个已经绑定到本unionId的Forguncy用户
            if (userName != null)
            {
                //有绑定用户，跳转到页面
                await dataContext.UserInfos.LoginAsync(dataContext.Context, userName, true);
                dataContext.Context.Response.Redirect(baseUrl);
                return new ExecuteResult { AllowWriteResultToResponse = false };
            }

            // A fresh GUID keys the cached profile; it travels in the page URL and lasts 20
            // minutes. This command instance is stored too, so the bind step reads this command's
            // column settings.
            string guid = Guid.NewGuid().ToString();
            DingTalkHelper.CacheDingTalkUserToken(dataContext.CacheService, guid, new CacheInfo
            {
                UserInfo = userInfoResult,
                Command = this
            });
            // Only the page name is encoded here. The GUID needs no encoding because it holds only
            // hex digits and hyphens.
            dataContext.Context.Response.Redirect(dataContext.AppBaseUrl + HttpUtility.UrlEncode(this.RelativeUserPageName) + "?DingTalkUserToken=" + guid);
            return new ExecuteResult { AllowWriteResultToResponse = false };
        }

        private string FindUserByUnionId(IServerCommandExecuteContext dataContext, string unionid)
        {
            return dataContext.UserInfos.GetUserNameByExtendedProperty(this.UnionidColumn, unionid);
        }

        /// <summary>
        /// Adds a user named by the unionid, with the nickname as full name. For an existing user,
        /// it updates only the full name when the nickname has changed and keeps the stored email.
        /// </summary>
        private async Task CreateOrUpdateUserAsync(IUserInfos userInfos, UserInfo userInfo)
        {
            var userInOrt = userInfos.GetUserInfo(userInfo.unionid);
            if (userInOrt == null)
            {
                await userInfos.AddUserAsync(
                    userInfo.unionid,
                    Guid.NewGuid().ToString().Substring(0, 14) + "1_a", //构造一个符合强密码格式的密码
                    "example@example.com", //ORT用户表要求有邮箱，但是本模式里不需要使用邮箱，凑个格式。
                    userInfo.nick,
                    null
                );
            }
            else
            {
                if (userInOrt.FullName == userInfo.nick)
                {
                    //昵称没有改变，用户信息也不需要保存
                    return;
                }

                await userInfos.UpdateUserAsync(userInfo.unionid, userInOrt.Email, userInfo.nick, null);
            }
        }

        private static ExecuteResult CreateErrorExecuteResult(Result result)
        {
            return new ExecuteResult
            {
                ErrCode = result.errcode,
                Message = result.errmsg
            };
        }

        /// <summary>
        /// Hides RelativeUserPageName, NickNameColumn and UnionidColumn while LoginMode is
        /// CreateNewUser, since that path reads none of them. Every other property falls back to
        /// the base rule.
        /// </summary>
        public override bool GetDesignerPropertyVisible(string propertyName, CommandScope commandScope)
        {
            if (propertyName == nameof(RelativeUserPageName) 
                || propertyName == nameof(NickNameColumn)
                || propertyName == nameof(UnionidColumn))
            {
                if (this.LoginMode == CreateUserMode.CreateNewUser)
                {
                    return false;
                }
            }
            return base.GetDesignerPropertyVisible(propertyName, commandScope);
        }
    }

    public enum CreateUserMode
    {
        [Description("创建用户")]
        CreateNewUser,
        [Description("与已有用户关联")]
        RelativeToUser

    }
}
