/*
 * Finishes the account-link step that DingTalkLoginCommand starts when no user holds a DingTalk
 * unionid yet. The command reads a cache key, checks a user name and password, and then loads the
 * DingTalk profile cached under that key. It writes the unionid, and also the nickname, onto that
 * existing user. It then logs the user in and deletes the cache entry, so the same key cannot
 * complete a second link. Each failed check returns an ExecuteResult with a non-zero ErrCode and a
 * message instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Threading.Tasks;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using GrapeCity.Forguncy.ServerApi;

namespace OpenDingTalkCommand
{
    [Icon("pack://application:,,,/OpenDingTalkCommand;component/Resources/Bind DingTalk user.png")]
    [ResourcesCategory("Command_Category_DingTalk")]
    public class BindUserToDingTalkCommand : Command, ICommandExecutableInServerSideAsync
    {
        public override string ToString()
        {
            return "绑定钉钉用户";
        }

        public override CommandScope GetCommandScope()
        {
            return CommandScope.ExecutableInServer;
        }

        [FormulaProperty]
        [DefaultValue(null)]
        [Required]
        [DisplayName("关联用户Token")]
        public object DingTalkUserToken { get; set; }

        [FormulaProperty]
        [DefaultValue(null)]
        [Required]
        [DisplayName("用户名")]
        public object UserName { get; set; }

        [FormulaProperty]
        [DefaultValue(null)]
        [Required]
        [DisplayName("密码")]
        public object Password { get; set; }

        public async Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext)
        {
            // Each formula is evaluated for this execution, and a null result becomes a null
            // string. For the token and the user name, the checks below turn a null string into
            // error codes 1 and 2.
            string tokenGUID = dataContext.EvaluateFormula(DingTalkUserToken)?.ToString();
            string userName = dataContext.EvaluateFormula(UserName)?.ToString();
            string password = dataContext.EvaluateFormula(Password)?.ToString();

            if (tokenGUID == null)
            {
                return new ExecuteResult
                {
                    ErrCode = 1,
                    Message = "关联用户Token值为空",
                };
            }

            if (userName == null)
            {
                return new ExecuteResult
                {
                    ErrCode = 2,
                    Message = "用户名为空",
                };
            }
            // The credentials are checked before the cache lookup, so a wrong password returns
            // code 3 and leaves the cached profile in place.
            if (!await dataContext.UserInfos.ValidateAsync(userName, password))
            {
                return new ExecuteResult
                {
                    ErrCode = 3,
                    Message = "用户名或密码不正确",
                };
            }

            // The token is the GUID under which DingTalkLoginCommand cached the profile and the
            // command itself for 20 minutes. A missing or expired entry yields null.
            CacheInfo cacheInfo = DingTalkHelper.GetUserFromDingTalkUserToken(dataContext.CacheService, tokenGUID);
            if (cacheInfo == null)
            {
                return new ExecuteResult
                {
                    ErrCode = 3,
                    Message = "关联用户Token无效或超时",
                };
            }

            GrapeCity.Forguncy.ServerApi.UserInfo userInfo = dataContext.UserInfos.GetUserInfo(userName);
            Dictionary<string, string> extendedProperties = new Dictionary<string, string>();
            // The unionid is stored in the column configured on the login command that created the
            // token. On later logins, FindUserByUnionId searches that same column to find this
            // user.
            extendedProperties[cacheInfo.Command.UnionidColumn] = cacheInfo.UserInfo.user_info.unionid;
            string nickName = cacheInfo.UserInfo.user_info.nick;

            // With no nickname column, the nickname replaces the built-in full name. Otherwise the
            // nickname goes into that column and the current full name is passed back unchanged.
            // The email is taken from the existing record in both branches.
            if(string.IsNullOrEmpty(cacheInfo.Command.NickNameColumn))
            {
                await dataContext.UserInfos.UpdateUserAsync(userName, userInfo.Email, nickName, extendedProperties);
            }
            else
            {
                extendedProperties[cacheInfo.Command.NickNameColumn] = nickName;

                await dataContext.UserInfos.UpdateUserAsync(userName, userInfo.Email, userInfo.FullName, extendedProperties);
            }

            await dataContext.UserInfos.LoginAsync(dataContext.Context, userName, false);
            // The key is removed only after the update and the login have finished. If either of
            // them throws, the entry stays until its 20 minutes expire.
            DingTalkHelper.RemoveUserFromDingTalkUserToken(dataContext.CacheService, tokenGUID);

            return new ExecuteResult();
        }
    }
}
