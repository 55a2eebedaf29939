/*
 * Exposes one user record through a wrapped DataRow, reading fixed column names on every access.
 * The "as string" casts turn DBNull or non-string values into null instead of throwing.
 */
using System.Data;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 用户信息
    /// </summary>
    public class UserInfo
    {
        private DataRow _row;

        /// <summary>
        /// The row is kept, not copied, so later changes to it show through these properties.
        /// </summary>
        public UserInfo(DataRow row)
        {
            _row = row;
        }

        public string UserName
        {
            get
            {
                return _row["FGC_UserName"] as string;
            }
        }


        public string FullName
        {
            get
            {
                return _row["FGC_FullName"] as string;
            }
        }

        public string Email
        {
            get
            {
                return _row["FGC_Email"] as string;
            }
        }

        public string Role
        {
            get
            {
                return _row["FGC_Role"] as string;
            }
        }

        /// <summary>
        /// 根据属性名称返回指定的属性值
        /// </summary>
        /// <param name="propertyName">用户信息对象的属性名称</param>
        /// <returns>指定属性的值，如果值不是字符串则返回 null</returns>
        public string GetPropertyValue(string propertyName)
        {
            // A name that is not a column of the row makes the DataRow indexer throw
            // ArgumentException, not return null.
            return _row[propertyName] as string;
        }
    }
}
