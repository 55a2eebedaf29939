using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 用户服务
    /// </summary>
    public interface IUserInfos
    {
        /// <summary>
        /// 获取所有用户的信息
        /// </summary>
        /// <returns>所有用户的信息</returns>
        List<UserInfo> GetUserInfos();

        /// <summary>
        /// 获取指定用户的信息
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <returns>指定的用户信息</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        UserInfo GetUserInfo(string userName);

        /// <summary>
        /// 根据扩展属性获取用户信息
        /// </summary>
        /// <param name="extendedPropertyName">扩展属性名称</param>
        /// <param name="value">用于搜索扩展属性的值</param>
        /// <returns>根据指定扩展属性获取的用户名</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        string GetUserNameByExtendedProperty(string extendedPropertyName, string value);

        /// <summary>
        /// 添加用户账户<br />
        /// 方法中的参数见 SSMS 软件中内置的默认表的结构。<br />
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="email">邮箱</param>
        /// <param name="displayName">显示名</param>
        /// <param name="extendedPropertyList">用户扩展属性列表</param>
        void AddUser(string userName, string password, string email, string displayName, Dictionary<string, string> extendedPropertyList);

        /// <summary>
        /// 异步添加用户账户
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <param name="email">邮箱</param>
        /// <param name="displayName">显示名</param>
        /// <param name="extendedPropertyList">用户扩展属性列表</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task AddUserAsync(string userName, string password, string email, string displayName, Dictionary<string, string> extendedPropertyList);

        /// <summary>
        /// 更新用户账户
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="email">邮箱</param>
        /// <param name="displayName">显示名</param>
        /// <param name="extendedPropertyList">用户扩展属性列表</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task UpdateUserAsync(string userName, string email, string displayName, Dictionary<string, string> extendedPropertyList);

        /// <summary>
        /// 删除用户账户
        /// </summary>
        /// <param name="userName">要删除用户账户的用户名</param>
        void DeleteUser(string userName);

        /// <summary>
        /// 异步删除用户账户
        /// </summary>
        /// <param name="userName">要删除用户账户的用户名</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task DeleteUserAsync(string userName);

        /// <summary>
        /// 获取可用的角色列表
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        List<string> GetRoles();

        /// <summary>
        /// 异步将一个或多个用户添加到角色
        /// </summary>
        /// <param name="roleName">角色名</param>
        /// <param name="userNames">用户名列表</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task AddUsersToRoleAsync(string roleName, IEnumerable<string> userNames);

        /// <summary>
        /// 异步将一个或多个用户移除角色
        /// </summary>
        /// <param name="roleName">角色名</param>
        /// <param name="userNames">用户名列表</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task RemoveUsersFromRoleAsync(string roleName, IEnumerable<string> userNames);

        /// <summary>
        /// 获取所有的组织信息
        /// </summary>
        /// <returns>所有组织信息的集合</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        List<OrganizationInfo> GetOrganizations();

        /// <summary>
        /// 异步批量添加一个或多个用户到组织机构
        /// </summary>
        /// <param name="organizationPath">组织机构路径</param>
        /// <param name="organizationMembers">添加到组织机构的成员信息</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task AddUsersToOrganizationAsync(string organizationPath, IEnumerable<OrganizationMember> organizationMembers);

        /// <summary>
        /// 异步批量从组织结构中移除用户
        /// </summary>
        /// <param name="organizationPath">要移除用户的组织结构</param>
        /// <param name="userNames">要移除的用户名集合</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task RemoveUsersFromOrganizationAsync(string organizationPath, IEnumerable<string> userNames);

        /// <summary>
        /// 异步移动整个组织机构到其它的上级组织机构下
        /// </summary>
        /// <param name="organizationPath">要移动的组织结构路径</param>
        /// <param name="newParentOrganizationPath">要移动的父组织结构路径</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task MoveEntireOrganizationAsync(string organizationPath, string newParentOrganizationPath);

        /// <summary>
        /// 获取所有组织层级的名称
        /// <para>层级的顺序由上至下</para>
        /// </summary>
        /// <returns>所有组织层级的名称</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        List<string> GetOrganizationLevels();

        /// <summary>
        /// 异步添加一个组织级别
        /// </summary>
        /// <param name="organizationLevelName">添加的组织级别名</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task AddOrganizationLevelAsync(string organizationLevelName);

        /// <summary>
        /// 异步删除一个已存在的组织级别
        /// </summary>
        /// <param name="organizationLevelName">要删除的组织级别名</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task DeleteOrganizationLevelAsync(string organizationLevelName);

        /// <summary>
        /// 异步更新组织级别
        /// </summary>
        /// <param name="oldOrganizationLevelName">组织级别的旧名称</param>
        /// <param name="newOrganizationLevelName">组织级别的新名称</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task UpdateOrganizationLevelAsync(string oldOrganizationLevelName, string newOrganizationLevelName);

        /// <summary>
        /// 异步向组织机构中添加一个下级组织
        /// </summary>
        /// <param name="organizationName">要添加的组织的名称</param>
        /// <param name="parentOrganizationPath">添加到组织机构路径</param>
        /// <param name="organizationLevel">组织级别的名称。要添加的节点所在组织级别的名称，级别名称需要在网站的系统设置 - 组织结构界面预定义。</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task AddOrganizationAsync(string organizationName, string parentOrganizationPath, string organizationLevel);

        /// <summary>
        /// 异步删除组织机构
        /// </summary>
        /// <param name="organizationPath">要删除的节点 Path</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task DeleteOrganizationAsync(string organizationPath);

        /// <summary>
        /// 异步更新组织的名称和级别
        /// </summary>
        /// <param name="oldOrganizationName">已存在组织的旧组织名</param>
        /// <param name="parentOrganizationPath">已存在组织的父组织路径</param>
        /// <param name="newOrganizationName">已存在组织的新组织名</param>
        /// <param name="newOrganizationLevel">更新组织的级别</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task UpdateOrganizationInfoAsync(string oldOrganizationName, string parentOrganizationPath, string newOrganizationName, string newOrganizationLevel);

        /// <summary>
        /// 获取用户信息中扩展属性的列表
        /// </summary>
        /// <returns>用户信息中的扩展属性名</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        List<string> GetExtendedProperties();

        /// <summary>
        /// 异步对指定用户进行登录
        /// </summary>
        /// <param name="context">当前请求的上下文</param>
        /// <param name="userName">需要登录用户的用户名</param>
        /// <param name="rememberMe">是否记住登录状态</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task LoginAsync(HttpContext context, string userName, bool rememberMe);

        /// <summary>
        /// 异步登出
        /// </summary>
        /// <param name="context">当前请求的上下文</param>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task LogoutAsync(HttpContext context);

        /// <summary>
        /// 异步验证用户信息是否存在
        /// </summary>
        /// <param name="userName">用户名</param>
        /// <param name="password">密码</param>
        /// <returns>false - 失败；true - 成功。</returns>
        [EditorBrowsable(EditorBrowsableState.Never)]
        Task<bool> ValidateAsync(string userName, string password);

        /// <summary>
        /// 网站的服务器地址
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        string UserServiceURL { get; }

        /// <summary>
        /// 清除缓存
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        void ClearCache();

        /// <summary>
        /// 使用的账户类型
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        AuthMode AuthenticationMode { get; }
    }
}
