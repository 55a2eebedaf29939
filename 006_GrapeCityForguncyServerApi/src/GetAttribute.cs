using System;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// GET类型的接口
    /// </summary>
    public class GetAttribute : Attribute
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public GetAttribute(){}
    }
}
