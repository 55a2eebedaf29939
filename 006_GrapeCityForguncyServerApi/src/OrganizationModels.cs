using System.Collections.Generic;
using System.ComponentModel;

namespace GrapeCity.Forguncy.ServerApi
{
    /// <summary>
    /// 组织机构信息
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class OrganizationInfo
    {
        /// <summary>
        /// 构造方法
        /// </summary>
        public OrganizationInfo()
        {
            // Both lists are created here and have private setters, so they are never null; fill
            // them through Add.
            SubOrganizations = new List<OrganizationInfo>();
            // A node with no children or members therefore shows empty lists, never null.
            OrganizationMembers = new List<OrganizationMember>();
        }

        /// <summary>
        /// 组织机构节点名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 组织机构节点所在的组织级别名字
        /// </summary>
        public string OrganizationLevelName { get; set; }

        /// <summary>
        /// 下级组织机构，没有时为空列表
        /// </summary>
        public List<OrganizationInfo> SubOrganizations { get; private set; }

        /// <summary>
        /// 组织机构中成员相关信息，没有时为空列表
        /// </summary>
        public List<OrganizationMember> OrganizationMembers { get; private set; }
    }

    /// <summary>
    /// 组织机构中成员相关信息
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never)]
    public class OrganizationMember
    {
        /// <summary>
        /// 成员的用户名
        /// </summary>
        public string UserName { get; set; }

        /// <summary>
        /// 是否是组织结构的负责人
        /// </summary>
        public bool IsLeader { get; set; }

        /// <summary>
        /// 成员所属组织机构中定义的角色
        /// </summary>
        public string OrganizationRole { get; set; }
    }
}
