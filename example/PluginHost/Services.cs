// In-memory stand-ins for the host server's services: the cache, the user store (Forms authentication, sign-in
// by cookie), the table store behind IDataAccess and the uploaded-file service. Users and tables are seeded
// from data.json. Members that no part calls throw NotSupportedException.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using GrapeCity.Forguncy.ServerApi;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authentication.Cookies;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;
using ServerDesignerCommon.Services;

namespace PluginHost
{
    /// <summary>
    /// Entries carry an absolute UTC expiry and are dropped lazily by the read that finds them
    /// stale. The untimed Add, RemoveAll and both Replace overloads throw NotSupportedException.
    /// </summary>
    public class MemoryCacheService : ICacheService
    {
        private readonly ConcurrentDictionary<string, (object Value, DateTime Expires)> _items = new ConcurrentDictionary<string, (object, DateTime)>();

        /// <summary>
        /// Goes through Get, so expired entries and entries holding null both report false.
        /// </summary>
        public bool Exists(string key) => Get(key) != null;

        public bool Add(string key, object value) => throw new NotSupportedException();

        /// <summary>
        /// Overwrites any entry under the key and restarts its lifetime. Example: added at 10:00
        /// UTC for 5 minutes, the value reads back until just before 10:05. A zero or negative span
        /// stores an entry that is already expired.
        /// </summary>
        public bool Add(string key, object value, TimeSpan expiresIn)
        {
            _items[key] = (value, DateTime.UtcNow + expiresIn);
            return true;
        }

        /// <summary>
        /// An expired entry that has not yet been read still counts as present and gives true.
        /// </summary>
        public bool Remove(string key) => _items.TryRemove(key, out _);

        /// <summary>
        /// Missing, expired, null or wrongly typed entries give default(T), so a missing int reads
        /// as 0.
        /// </summary>
        public T Get<T>(string key) => Get(key) is T value ? value : default;

        public object Get(string key)
        {
            // A null key counts as a miss rather than reaching the dictionary, which would throw
            // ArgumentNullException.
            if (key == null || !_items.TryGetValue(key, out var item))
            {
                return null;
            }
            // Expiry is inclusive: a read at exactly the expiry instant already treats the entry
            // as gone.
            if (item.Expires <= DateTime.UtcNow)
            {
                _items.TryRemove(key, out _);
                return null;
            }
            return item.Value;
        }

        public void RemoveAll(IEnumerable<string> keys) => throw new NotSupportedException();

        public bool Replace(string key, object value) => throw new NotSupportedException();

        public bool Replace(string key, object value, TimeSpan expiresIn) => throw new NotSupportedException();
    }

    /// <summary>
    /// Users are rows of one DataTable. Its columns are the fixed user fields plus each property
    /// name seen in seed data or extended properties, and users who lack a property hold DBNull
    /// there. Row access after construction locks the table, and user names compare ordinally, so
    /// case matters.
    /// </summary>
    public class UserStore : IUserInfos
    {
        private const string PasswordColumn = "FGC_Password";
        private readonly DataTable _users = new DataTable();

        public UserStore(JArray users, AuthMode authenticationMode)
        {
            AuthenticationMode = authenticationMode;
            // The fixed columns exist even if seed data lacks them, so FindRow and SetUser never
            // hit a missing one.
            foreach (var column in new[] { "FGC_UserName", "FGC_FullName", "FGC_Email", "FGC_Role", PasswordColumn })
            {
                _users.Columns.Add(column);
            }
            // Null seed data gives an empty store, and an element that is not an object makes the
            // foreach cast throw. Duplicate seeded names are not rejected, and FindRow returns the
            // first of them.
            foreach (JObject user in users ?? new JArray())
            {
                var row = _users.NewRow();
                foreach (var property in user.Properties())
                {
                    EnsureColumn(property.Name);
                    // A JSON number 42 is stored as "42", while a nested object or array makes the
                    // string cast throw ArgumentException.
                    row[property.Name] = (string)property.Value;
                }
                _users.Rows.Add(row);
            }
        }

        public AuthMode AuthenticationMode { get; }

        public UserInfo GetUserInfo(string userName)
        {
            lock (_users)
            {
                var row = FindRow("FGC_UserName", userName);
                return row == null ? null : new UserInfo(row);
            }
        }

        public string GetUserNameByExtendedProperty(string extendedPropertyName, string value)
        {
            lock (_users)
            {
                // An extended property that was never added gives null rather than the
                // ArgumentException that a missing column throws; a lookup with no match also
                // gives null.
                return _users.Columns.Contains(extendedPropertyName) ? FindRow(extendedPropertyName, value)?["FGC_UserName"] as string : null;
            }
        }

        public Task AddUserAsync(string userName, string password, string email, string displayName, Dictionary<string, string> extendedPropertyList)
        {
            lock (_users)
            {
                // The check and the insert share one lock, so two concurrent adds of one name
                // can't both pass. A duplicate throws at the call itself, not through the returned
                // Task.
                if (FindRow("FGC_UserName", userName) != null)
                {
                    throw new InvalidOperationException("User already exists: " + userName);
                }
                var row = _users.NewRow();
                row["FGC_UserName"] = userName;
                row[PasswordColumn] = password;
                _users.Rows.Add(row);
                SetUser(row, email, displayName, extendedPropertyList);
            }
            return Task.CompletedTask;
        }

        public Task UpdateUserAsync(string userName, string email, string displayName, Dictionary<string, string> extendedPropertyList)
        {
            lock (_users)
            {
                // Email and display name are replaced with whatever is passed, while extended
                // properties are added or overwritten but never removed.
                var row = FindRow("FGC_UserName", userName) ?? throw new InvalidOperationException("No such user: " + userName);
                SetUser(row, email, displayName, extendedPropertyList);
            }
            return Task.CompletedTask;
        }

        public Task<bool> ValidateAsync(string userName, string password)
        {
            lock (_users)
            {
                var row = FindRow("FGC_UserName", userName);
                // The compare is ordinal and case-sensitive. A row without a password reads
                // DBNull, which the as cast turns into null, so no password matches it.
                return Task.FromResult(row != null && password != null && row[PasswordColumn] as string == password);
            }
        }

        public Task LoginAsync(HttpContext context, string userName, bool rememberMe)
        {
            // Only the name claim goes into the cookie. Nothing checks the user or password here,
            // so ValidateAsync must succeed first.
            var identity = new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, userName) }, CookieAuthenticationDefaults.AuthenticationScheme);
            // Needs cookie authentication registered, or SignInAsync throws. rememberMe makes the
            // cookie persistent beyond the browser session.
            return context.SignInAsync(CookieAuthenticationDefaults.AuthenticationScheme, new ClaimsPrincipal(identity), new AuthenticationProperties { IsPersistent = rememberMe });
        }

        /// <summary>
        /// Callers hold the table lock. DataTable column lookup ignores case, so an extended key
        /// "fgc_email" overwrites the email set just above.
        /// </summary>
        private void SetUser(DataRow row, string email, string displayName, Dictionary<string, string> extendedPropertyList)
        {
            row["FGC_Email"] = email;
            row["FGC_FullName"] = displayName;
            foreach (var property in extendedPropertyList ?? new Dictionary<string, string>())
            {
                EnsureColumn(property.Key);
                row[property.Key] = property.Value;
            }
        }

        private void EnsureColumn(string name)
        {
            if (!_users.Columns.Contains(name))
            {
                _users.Columns.Add(name);
            }
        }

        /// <summary>
        /// Returns the first match of a linear scan. A null value matches nothing, and the column
        /// must exist or row indexing throws ArgumentException.
        /// </summary>
        private DataRow FindRow(string column, string value)
        {
            return _users.Rows.Cast<DataRow>().FirstOrDefault(r => value != null && r[column] as string == value);
        }

        /// <summary>
        /// Every member from here to the end of the class throws NotSupportedException, including
        /// the synchronous AddUser and LogoutAsync.
        /// </summary>
        public List<UserInfo> GetUserInfos() => throw new NotSupportedException();
        public void AddUser(string userName, string password, string email, string displayName, Dictionary<string, string> extendedPropertyList) => throw new NotSupportedException();
        public void DeleteUser(string userName) => throw new NotSupportedException();
        public Task DeleteUserAsync(string userName) => throw new NotSupportedException();
        public List<string> GetRoles() => throw new NotSupportedException();
        public Task AddUsersToRoleAsync(string roleName, IEnumerable<string> userNames) => throw new NotSupportedException();
        public Task RemoveUsersFromRoleAsync(string roleName, IEnumerable<string> userNames) => throw new NotSupportedException();
        public List<OrganizationInfo> GetOrganizations() => throw new NotSupportedException();
        public Task AddUsersToOrganizationAsync(string organizationPath, IEnumerable<OrganizationMember> organizationMembers) => throw new NotSupportedException();
        public Task RemoveUsersFromOrganizationAsync(string organizationPath, IEnumerable<string> userNames) => throw new NotSupportedException();
        public Task MoveEntireOrganizationAsync(string organizationPath, string newParentOrganizationPath) => throw new NotSupportedException();
        public List<string> GetOrganizationLevels() => throw new NotSupportedException();
        public Task AddOrganizationLevelAsync(string organizationLevelName) => throw new NotSupportedException();
        public Task DeleteOrganizationLevelAsync(string organizationLevelName) => throw new NotSupportedException();
        public Task UpdateOrganizationLevelAsync(string oldOrganizationLevelName, string newOrganizationLevelName) => throw new NotSupportedException();
        public Task AddOrganizationAsync(string organizationName, string parentOrganizationPath, string organizationLevel) => throw new NotSupportedException();
        public Task DeleteOrganizationAsync(string organizationPath) => throw new NotSupportedException();
        public Task UpdateOrganizationInfoAsync(string oldOrganizationName, string parentOrganizationPath, string newOrganizationName, string newOrganizationLevel) => throw new NotSupportedException();
        public List<string> GetExtendedProperties() => throw new NotSupportedException();
        public Task LogoutAsync(HttpContext context) => throw new NotSupportedException();
        public string UserServiceURL => throw new NotSupportedException();
        public void ClearCache() => throw new NotSupportedException();
    }

    /// <summary>
    /// Each root property of the seed JSON names a table that holds an array of row objects.
    /// Besides the constructor, only the primary-key GetTableData works.
    /// </summary>
    public class TableStore : IDataAccess
    {
        private readonly JObject _tables;

        public TableStore(JObject tables)
        {
            _tables = tables ?? new JObject();
        }

        /// <summary>
        /// The first row of the table whose primary key column holds the given value.
        /// </summary>
        public Dictionary<string, object> GetTableData(string tableName, ColumnValuePair primaryKey)
        {
            // The key is compared as text: key value 7 (an int) becomes "7" and finds a row whose
            // cell is 7 or "7". A missing or non-array table gives null, and array items that are
            // not objects are skipped.
            var row = (_tables[tableName] as JArray)?.OfType<JObject>()
                .FirstOrDefault(r => (string)r[primaryKey.ColumnName] == Convert.ToString(primaryKey.Value));
            // Gives null when nothing matches. Cells unwrap to CLR values, so JSON integers come
            // back as long, and a nested object or array in the row throws InvalidCastException.
            return row?.Properties().ToDictionary(p => p.Name, p => ((JValue)p.Value).Value);
        }

        public object GetTableData(string odataPath) => throw new NotSupportedException();
        public Task<List<Dictionary<object, object>>> GetTableDataAsync(string tableName, IEnumerable<object> bindingInfos, object queryCondition, object orderBy, object top) => throw new NotSupportedException();
        public Task<int> GetTableDataRowCountAsync(string tableName, object queryCondition) => throw new NotSupportedException();
        public void UpdateTableData(string tableName, ColumnValuePair primaryKey, Dictionary<string, object> updateValues) => throw new NotSupportedException();
        public Task UpdateTableDataAsync(string tableName, ColumnValuePair primaryKey, Dictionary<string, object> updateValues) => throw new NotSupportedException();
        public void DeleteTableData(string tableName, ColumnValuePair primaryKey) => throw new NotSupportedException();
        public Task DeleteTableDataAsync(string tableName, ColumnValuePair primaryKey) => throw new NotSupportedException();
        public void AddTableData(string tableName, Dictionary<string, object> newValues) => throw new NotSupportedException();
        public Task AddTableDataAsync(string tableName, Dictionary<string, object> newValues) => throw new NotSupportedException();
        public Task<Dictionary<string, object>> AddTableDataWithResultAsync(string tableName, Dictionary<string, object> newValues, bool needJustInsertValue) => throw new NotSupportedException();
        public void ModifyTablesData(Dictionary<string, ModifyData> modifyData) => throw new NotSupportedException();
        public Task ModifyTablesDataAsync(Dictionary<string, ModifyData> modifyData) => throw new NotSupportedException();
        public string GetConnectionString(string tableName) => throw new NotSupportedException();
        public string GetConnectionStringByID(string connectionStringID) => throw new NotSupportedException();
        public void BeginTransaction(string connectionStr) => throw new NotSupportedException();
        public void BeginTransaction(string connectionStr, IsolationLevel isolationLevel) => throw new NotSupportedException();
        public void CommitTransaction(string connectionStr) => throw new NotSupportedException();
        public void RollbackTransaction(string connectionStr) => throw new NotSupportedException();
        public Task<IStoredProcedureParamter[]> CallStoredProcedureAsync(string connectionStringID, string procedureName, params IStoredProcedureParamter[] procedureParamters) => throw new NotSupportedException();
    }

    /// <summary>
    /// Does not check that the named files exist.
    /// </summary>
    public class UploadFileService : IServerFileService
    {
        private readonly string _uploadFolder;

        public UploadFileService(string uploadFolder)
        {
            _uploadFolder = uploadFolder;
        }

        public IEnumerable<string> GetFilesFromAttachmentValue(string attachmentValue)
        {
            // Null or empty input gives no paths and empty segments drop out, so "a.png||b.pdf|"
            // yields two full paths under the upload folder. A relative folder resolves against
            // the current directory when the result is enumerated.
            return (attachmentValue ?? "").Split('|', StringSplitOptions.RemoveEmptyEntries)
                .Select(name => Path.GetFullPath(Path.Combine(_uploadFolder, name)));
        }
    }
}
