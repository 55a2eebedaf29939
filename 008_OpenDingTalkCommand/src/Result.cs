/*
 * Json.NET shapes for the DingTalk SNS replies and request bodies. The property names are the JSON
 * field names, so renaming one breaks the mapping. Every reply type derives from Result, which
 * lets DingTalkHelper.Request build an error object of any of them and lets callers check errcode
 * alone.
 */
namespace OpenDingTalkCommand
{
    public class Result
    {
        public int errcode { get; set; }
        public string errmsg { get; set; }
    }

    public class GetAccessTokenResult : Result
    {
        public string access_token { get; set; }
    }

    public class GetPersistentCodeRequest
    {
        public string tmp_auth_code { get; set; }
    }
    public class GetPersistentCodeResult : Result
    {
        public string openid { get; set; }

        public string persistent_code { get; set; }

        public string unionid { get; set; }
    }

    public class GetSNSTokenRequest
    {
        public string openid { get; set; }

        public string persistent_code { get; set; }
    }

    public class GetSNSTokenResult : Result
    {
        public string sns_token { get; set; }

        public int expires_in { get; set; }
    }

    public class UserInfoResult : Result
    {
        public System.Collections.Generic.List<CorpInfo> corp_info { get; set; }

        public UserInfo user_info { get; set; }
    }

    public class CorpInfo
    {
        public string corp_name { get; set; }

        public bool is_auth { get; set; }

        public bool is_manager { get; set; }

        public int rights_level { get; set; }


    }

    /// <summary>
    /// Holds the user_info part of the getuserinfo reply. The unionid is the value the login stores
    /// and matches on, and nick becomes the full name or the NickNameColumn value.
    /// </summary>
    public class UserInfo
    {
        public string maskedMobile { get; set; }

        public string nick { get; set; }

        public string openid { get; set; }

        public string unionid { get; set; }

        public string dingId { get; set; }
    }
}
