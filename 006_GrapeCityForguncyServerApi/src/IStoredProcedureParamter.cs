using System.ComponentModel;
using System.Data;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 存储过程参数
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface IStoredProcedureParamter
    {
        /// <summary>
        /// 参数名
        /// </summary>
        string Name { get; set; }

        /// <summary>
        /// 参数值
        /// </summary>
        object Value { get; set; }

        /// <summary>
        /// 返回值绑定的单元格
        /// </summary>
        object ReturnCell { get; set; }

        /// <summary>
        /// 参数方向
        /// </summary>
        ParameterDirection Direction { get; set; }

        /// <summary>
        /// 参数类型
        /// </summary>
        string DataType { get; set; }
    }
}
