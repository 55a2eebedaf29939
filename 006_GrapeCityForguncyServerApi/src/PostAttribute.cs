using System;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// Post类型的接口
    /// </summary>
    public class PostAttribute : Attribute
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public PostAttribute(){}
    }
}
