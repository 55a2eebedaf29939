/*
 * Describes the changes to one table as three lists: rows to delete, found by a key column and
 * value; rows to add, as column-name-to-value dictionaries; and rows to edit, each pairing a key
 * with new values. IDataAccess.ModifyTablesData takes a dictionary from table name to ModifyData.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace GrapeCity.Forguncy.ServerApi
{
    public class ModifyData
    {
        /// <summary>
        /// All three lists are created here, so callers can add rows at once. Because the setters
        /// are private, outside code can fill the lists but can never swap one for null.
        /// </summary>
        public ModifyData()
        {
            DeleteRows = new List<ColumnValuePair>();
            AddRows = new List<Dictionary<string, object>>();
            EditRows = new List<EditData>();
        }

        public List<ColumnValuePair> DeleteRows { get; private set; }

        public List<Dictionary<string, object>> AddRows { get; private set; }

        public List<EditData> EditRows { get; private set; }
    }

    public class EditData
    {
        /// <summary>
        /// 主键
        /// </summary>
        public ColumnValuePair PrimaryKey { get; set; }

        /// <summary>
        /// 值的字典
        /// </summary>
        public Dictionary<string, object> Values { get; set; }
    }

    /// <summary>
    /// 注意：由于类型 DataAccess.ReadOnlyID 在 DataAccess.ColumnID 中使用，因此不允许以 F_ 开头的列名，也不允许使用 SqlCondition 为名称去修改任何真实的数据库列。
    /// </summary>
    public class ColumnValuePair
    {
        /// <summary>
        /// 字段名
        /// </summary>
        public string ColumnName { get; set; }

        /// <summary>
        /// 字段值
        /// </summary>
        public object Value { get; set; }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public object SqlCondition { get; set; }
    }
}
