using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace JsonDataSource
{
    public static class JsonParseHelper
    {
        /// <summary>
        /// The dotted name of every property in the JSON; the properties of an array's items are named under the
        /// array's name (for example "data" and "data.id"). Text that is not JSON throws.
        /// </summary>
        public static List<string> GetPropertyNames(string json)
        {
            var names = new List<string>();
            CollectPropertyNames(JToken.Parse(json), string.Empty, names);
            return names.Distinct().ToList();
        }

        /// <summary>
        /// The part of a dotted name before its last dot; empty for a top-level name.
        /// </summary>
        public static string GetParentName(string name)
        {
            var index = name.LastIndexOf('.');
            return index < 0 ? string.Empty : name.Substring(0, index);
        }

        private static void CollectPropertyNames(JToken token, string parentName, List<string> names)
        {
            if (token is JObject obj)
            {
                foreach (var property in obj.Properties())
                {
                    var name = string.IsNullOrEmpty(parentName) ? property.Name : parentName + "." + property.Name;
                    names.Add(name);
                    CollectPropertyNames(property.Value, name, names);
                }
            }
            else if (token is JArray array)
            {
                foreach (var item in array)
                {
                    CollectPropertyNames(item, parentName, names);
                }
            }
        }
    }
}
