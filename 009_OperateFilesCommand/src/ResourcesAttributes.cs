/*
 * Attributes that take a resource key instead of literal text and look the text up through the
 * generated Resources class. Display name and description are resolved on each read, while the
 * category is resolved once, at construction.
 */
using System.ComponentModel;
using OperateFilesCommand.Properties;

namespace OperateFilesCommand
{
    /// <summary>
    /// 显示名称特性
    /// </summary>
    public class ResourcesDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ResourcesDisplayNameAttribute(string displayName)
            : base(displayName)
        {
        }

        /// <summary>
        /// 显示名称
        /// </summary>
        public override string DisplayName
        {
            get
            {
                // base.DisplayName holds the key passed to the constructor;
                // ResourceManager.GetString returns null for an unknown key.
                return Resources.ResourceManager.GetString(base.DisplayName);
            }
        }
    }

    /// <summary>
    /// 描述特性
    /// </summary>
    public class ResourcesDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ResourcesDescriptionAttribute(string description) : 
            base(description)
        {
        }

        /// <summary>
        /// 描述
        /// </summary>
        public override string Description
        {
            get
            {
                // Uses the same lookup, keyed by the string passed to the constructor.
                return Resources.ResourceManager.GetString(base.Description);
            }
        }
    }

    /// <summary>
    /// 类型特性
    /// </summary>
    public class ResourcesCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        public ResourcesCategoryAttribute(string category)
            : base(Resources.ResourceManager.GetString(category))
        {
        }
    }
}
