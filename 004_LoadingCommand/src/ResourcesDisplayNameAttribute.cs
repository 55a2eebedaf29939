/*
 * Display-name attribute that treats its constructor argument as a resource key.
 */
using System.ComponentModel;

namespace LoadingCommand
{
    public class ResourcesDisplayNameAttribute : DisplayNameAttribute
    {
        public ResourcesDisplayNameAttribute(string displayName) : base(displayName)
        {
        }

        /// <summary>
        /// The key is looked up on every read, and a missing key gives null.
        /// </summary>
        public override string DisplayName => Properties.Resources.ResourceManager.GetString(base.DisplayName);
    }
}
