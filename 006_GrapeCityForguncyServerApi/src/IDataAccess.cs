using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Threading.Tasks;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 数据访问器接口<br />
    /// 使用此接口，可以绕过权限验证，访问数据库或数据源中的数据。<br />
    /// For .NET Framework<br />
    /// 在网站操作菜单中单击“获取 ASP.NET API 代码”，可导出 Api.cs 文件。将此文件添加到您自己的 C#/VB.NET 项目中，并使用 Api 类中的<a href="../html/P_GrapeCity_Forguncy_ServerApi_Api_DataAccess.htm">DataAccess</a>属性调用其中的方法。<br />
    /// For .NET & .NET Core<br />
    /// 调用 \api\ASPAPI.Net 目录下的代码文件中的 <a href="../html/P_GrapeCity_Forguncy_ServerApi_ForguncyApi_DataAccess.htm">DataAccess</a>属性，调用其中的方法。
    /// </summary>
    public interface IDataAccess
    {
        /// <summary>
        /// 获取表格中的一行数据
        /// </summary>
        /// <param name="tableName">数据库表名</param>
        /// <param name="primaryKey">用于区分数据值的主键</param>
        /// <returns>数据库数据字典</returns>
        Dictionary<string,object> GetTableData(string tableName, ColumnValuePair primaryKey);

        /// <summary>
        /// 通过 OData 路径获取数据库数据 
        /// <para>如 http://localhost:4560/OData/PersonDB/Persons?$filter=PersonId%20eq%201 </para>
        /// </summary>
        /// <param name="odataPath">OData 路径</param>
        /// <returns>获取到的数据</returns>
        object GetTableData(string odataPath);

        /// <summary>
        /// 获取数据
        /// </summary>
        /// <param name="tableName">数据库表名</param>
        /// <param name="bindingInfos">绑定信息</param>
        /// <param name="queryCondition">查询条件</param>
        /// <param name="orderBy">排序</param>
        /// <param name="top">要获取的行数，null表示获取全部</param>
        /// <returns>获取的所有数据</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task<List<Dictionary<object,object>>> GetTableDataAsync(string tableName, IEnumerable<object> bindingInfos, object queryCondition, object orderBy, object top);

        /// <summary>
        /// 获取数据数量
        /// </summary>
        /// <param name="tableName">数据库中的表名</param>
        /// <param name="queryCondition">查询条件</param>
        /// <returns>符合查询条件的数据数量</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task<int> GetTableDataRowCountAsync(string tableName, object queryCondition);

        /// <summary>
        /// 更新表格数据
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">主键信息</param>
        /// <param name="updateValues">被更新的索引和值的字典：键 - 需要更新的列名；值 - 需要更新的值。</param>
        /// </summary>
        void UpdateTableData(string tableName,ColumnValuePair primaryKey,Dictionary<string,object> updateValues);

        /// <summary>
        /// 异步更新数据表
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">主键信息</param>
        /// <param name="updateValues">被更新的索引和值的字典：键 - 需要更新的列名；值 - 需要更新的值。</param>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task UpdateTableDataAsync(string tableName, ColumnValuePair primaryKey, Dictionary<string, object> updateValues);

        /// <summary>
        /// 删除表格数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">主键信息</param>
        void DeleteTableData(string tableName, ColumnValuePair primaryKey);

        /// <summary>
        /// 异步删除表格数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="primaryKey">主键信息</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task DeleteTableDataAsync(string tableName, ColumnValuePair primaryKey);

        /// <summary>
        /// 增加一行表格数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="newValues">新的索引和值的字典：键 - 列名；值 - 值。</param>
        void AddTableData(string tableName, Dictionary<string, object> newValues);

        /// <summary>
        /// 异步增加一行表格数据
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="newValues">新的索引和值的字典：键 - 列名；值 - 值。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task AddTableDataAsync(string tableName, Dictionary<string, object> newValues);

        /// <summary>
        /// 异步增加一行表格数据并返回<br />
        /// 返回的值：<br />
        ///     只有当一个表格只有一列标识列时，返回的字典的 Count 才为 1，并且将这一列的列名作为 Key，插入行的对应列的值作为 Value<br />
        ///     否则，字典为空
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <param name="newValues">新的索引和值的字典：键 - 列名；值 - 值。</param>
        /// <param name="needJustInsertValue">插入表格的数据的值中是否存在标识列，如果存在则为 false</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task<Dictionary<string, object>> AddTableDataWithResultAsync(string tableName, Dictionary<string, object> newValues, bool needJustInsertValue);

        /// <summary>
        /// 统一修改数据。
        /// <param name="modifyData">一个KeyValuePair对象。对象的 key 对应要操作的表名，对象的 value 对应要对表做的操作。</param>
        /// </summary>
        void ModifyTablesData(Dictionary<string, ModifyData> modifyData);

        /// <summary>
        /// 异步统一修改数据。
        /// <param name="modifyData">一个KeyValuePair对象。对象的 key 对应要操作的表名，对象的 value 对应要对表做的操作。</param>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task ModifyTablesDataAsync(Dictionary<string, ModifyData> modifyData);

        /// <summary>
        /// 通过表的名称获取连接字符串
        /// </summary>
        /// <param name="tableName">表名</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        string GetConnectionString(string tableName);

        /// <summary>
        /// 通过连接字符串的ID获取连接字符串
        /// </summary>
        /// <param name="connectionStringID">连接字符串的ID</param>
        /// <returns></returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        string GetConnectionStringByID(string connectionStringID);

        /// <summary>
        /// 开启事务
        /// <param name="connectionStr">连接字符串</param>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void BeginTransaction(string connectionStr);

        /// <summary>
        /// 开启事务
        /// <param name="connectionStr">连接字符串</param>
        /// <param name="isolationLevel">事务隔离级别</param>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void BeginTransaction(string connectionStr, System.Data.IsolationLevel isolationLevel);

        /// <summary>
        /// 提交事务
        /// <param name="connectionStr">连接字符串</param>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void CommitTransaction(string connectionStr);

        /// <summary>
        /// 回滚事务
        /// <param name="connectionStr">连接字符串</param>
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void RollbackTransaction(string connectionStr);

        /// <summary>
        /// 存储过程调用
        /// </summary>
        /// <param name="connectionStringID">连接字符串ID</param>
        /// <param name="procedureName">存储过程名称</param>
        /// <param name="procedureParamters">存储过程参数</param>
        /// <returns>获取输出参数和返回值，类型为IStoredProcedureParamter，元素的值依次为：输出参数1、...、返回值1、...</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task<IStoredProcedureParamter[]> CallStoredProcedureAsync(string connectionStringID, string procedureName, params IStoredProcedureParamter[] procedureParamters);
    }
}
