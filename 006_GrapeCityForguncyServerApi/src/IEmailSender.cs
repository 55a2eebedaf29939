using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 邮件发送接口<br />
    /// 可用于执行发送邮件的相关操作。<br />
    /// For .NET Framework<br />
    /// 在网站操作菜单中单击“获取 ASP.NET API 代码”，可导出 Api.cs 文件。将此文件添加到您自己的 C#/VB.NET 项目中，并使用 Api 类中的<a href="../html/P_GrapeCity_Forguncy_ServerApi_Api_EmailSender.htm">EmailSender</a>属性调用其中的方法。<br />
    /// For .NET & .NET Core<br />
    /// 调用 \api\ASPAPI.Net 目录下的代码文件中的 <a href="../html/P_GrapeCity_Forguncy_ServerApi_ForguncyApi_EmailSender.htm">EmailSender</a>属性，调用其中的方法。
    /// </summary>
    public interface IEmailSender
    {
        /// <summary>
        /// 发送单封邮件
        /// </summary>
        /// <param name="from">邮件发件人</param>
        /// <param name="to">邮件收件人</param>
        /// <param name="title">邮件标题</param>
        /// <param name="content">邮件内容</param>
        /// <returns>邮箱服务器响应内容</returns>
        string SendEmail(string from, string to, string title, string content);

        /// <summary>
        /// 群发一封或多封邮件
        /// </summary>
        /// <param name="from">邮件发件人</param>
        /// <param name="to">邮件收件人列表</param>
        /// <param name="title">邮件标题</param>
        /// <param name="content">邮件内容</param>
        /// <returns>邮箱服务器响应内容</returns>
        string SendEmail(string from, List<string> to, string title, string content);

        /// <summary>
        /// 发送邮件
        /// </summary>
        /// <param name="mailMessage">邮件对象</param>
        /// <returns>邮箱服务器响应内容</returns>
        string SendEmail(FgcMailMessage mailMessage);

        /// <summary>
        /// 发送一封或多封邮件
        /// </summary>
        /// <param name="from">发送方</param>
        /// <param name="to">目标接收方</param>
        /// <param name="title">邮件标题</param>
        /// <param name="content">邮件内容</param>
        /// <returns>邮箱服务器响应内容</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task<string> SendEmailAsync(string from, List<string> to, string title, string content);

        /// <summary>
        /// 异步发送邮件
        /// </summary>
        /// <param name="mailMessage"></param>
        /// <returns>邮箱服务器响应内容</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task<string> SendEmailAsync(FgcMailMessage mailMessage);
    }
}
