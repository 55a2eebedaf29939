using System;
using System.ComponentModel;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 定时器API。
    /// 在网站的视觉表上设计，以每隔固定时间执行后台服务<br />
    /// For .NET Framework<br />
    /// 添加定时器 API，请参阅“从Excel中导入API”<br />
    /// For .NET & .NET Core<br />
    /// 在.Net Core版本中，使用 API 特性可以自动添加 ScheduleApi
    /// </summary>
    public class ScheduleApiAttribute : Attribute
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="startWhen">在每次开始执行的时间，如 01:00，开始时间必须后于当前时间</param>
        /// <param name="interval">时间间隔</param>
        public ScheduleApiAttribute(string startWhen, string interval)
        {
            // A failed parse leaves intervalValue at TimeSpan.Zero rather than throwing, so
            // IsValid must be checked before Interval is used.
            bool isValid = TimeSpan.TryParse(interval, out TimeSpan intervalValue);
            bool startWhenIsValid = TimeSpan.TryParse(startWhen, out TimeSpan startWhenValue);
            StartWhen = startWhenValue;
            Interval = intervalValue;
            // An empty or unparsable startWhen (the one-argument constructor passes "") leaves
            // StartWhen at zero and schedules the first run at server start.
            StartWhenServerStart = !startWhenIsValid;
            IsValid = isValid;
        }
        /// <summary>
        /// 构造方法
        /// </summary>
        /// <param name="interval">时间间隔</param>
        public ScheduleApiAttribute(string interval):this("",interval){}
        /// <summary>
        /// 每次执行的开始时间
        /// </summary>
        public TimeSpan StartWhen { get; private set; }
        /// <summary>
        /// 执行的时间间隔
        /// </summary>
        public TimeSpan Interval { get; private set; }
        /// <summary>
        /// Backing store for StartWhenServerStart; both are public, so renaming either changes the
        /// public surface.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        public bool StartWheServerStart { get; private set; }
        /// <summary>
        /// 服务器启动时进行第一次调度
        /// </summary>
        public bool StartWhenServerStart
        {
            get { return StartWheServerStart; }
            private set { StartWheServerStart = value; }
        }
        /// <summary>
        /// 检查创建时使用的开始时间间隔值，是否能正常解析
        /// </summary>
        public bool IsValid { get; private set; }
    }
}
