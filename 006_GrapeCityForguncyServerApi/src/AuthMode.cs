using System.ComponentModel;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 认证方式枚举
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public enum AuthMode//一定要与ServerApi那边保持一致
    {
        /// <summary>
        /// Windows方式
        /// </summary>
        Windows = 1,

        /// <summary>
        /// 表单方式
        /// </summary>
        Forms = 3,

        /// <summary>
        /// 安全提供程序方式
        /// </summary>
        SecurityProvider = 4,
    }
}
