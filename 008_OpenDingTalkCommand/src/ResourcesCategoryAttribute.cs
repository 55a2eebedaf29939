/*
 * Makes a category attribute whose name is the localized string for a resource key.
 */
using System.ComponentModel;

namespace OpenDingTalkCommand
{
    public class ResourcesCategoryAttribute : CategoryAttribute
    {
        public ResourcesCategoryAttribute(string category) : base(Resource.ResourceManager.GetString(category))
        {
        }
    }

}
