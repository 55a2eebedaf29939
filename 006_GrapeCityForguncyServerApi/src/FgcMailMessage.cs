using System.Collections.Generic;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 邮件消息对象
    /// </summary>
    public class FgcMailMessage
    {
        /// <summary>
        /// 发件人邮箱
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// 收件人邮箱
        /// </summary>
        public List<string> To { get; set; }

        /// <summary>
        /// 抄送邮箱
        /// </summary>
        public List<string> CC { get; set; }

        /// <summary>
        /// 匿名抄送邮箱
        /// </summary>
        public List<string> BCC { get; set; }

        /// <summary>
        /// 邮件附件
        /// </summary>
        public List<string> Attachments { get; set; }

        /// <summary>
        /// 邮件标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 邮件内容
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// 邮件优先级
        /// </summary>
        public string Priority { get; set; }

        /// <summary>
        /// 是否将内容解析为纯文本
        /// </summary>
        public bool SendAsPlainText { get; set; }
    }
}
