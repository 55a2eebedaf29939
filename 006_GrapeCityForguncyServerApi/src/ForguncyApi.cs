using System.ComponentModel;
using Microsoft.AspNetCore.Http;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 在服务器端应用程序中，可以使用此 API 对象来访问某些内置功能
    /// </summary>
    public class ForguncyApi
    {
        /// <summary>
        /// 直接访问数据的对象
        /// </summary>
        public IDataAccess DataAccess { get; set; }

        /// <summary>
        /// HTTP 上下文
        /// </summary>
        public HttpContext Context { get; set; }

        /// <summary>
        /// 邮件发送者
        /// </summary>
        public IEmailSender EmailSender { get; set; }

        /// <summary>
        /// 用户服务
        /// </summary>
        public IUserInfos UserInfos { get; set; }

        /// <summary>
        /// Hidden from IntelliSense but still public; like the other properties, it stays null
        /// until the host assigns it.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public string ServerUserCustomCellTypeFilesFolderName { get; set; }
    }
}
