// Stand-in for the host platform's plug-in SDK: the designer attributes, the
// formula-reference and search contracts, and the clone helper the parts use.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace GrapeCity.Forguncy.Plugin
{
    [AttributeUsage(AttributeTargets.Class)]
    public class IconAttribute : Attribute
    {
        public IconAttribute(string iconPath)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class OrderWeightAttribute : Attribute
    {
        public OrderWeightAttribute(int orderWeight)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class FormulaPropertyAttribute : Attribute
    {
        public FormulaPropertyAttribute()
        {
        }

        public FormulaPropertyAttribute(bool acceptsValue)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class SearchablePropertyAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ColorPropertyAttribute : Attribute
    {
    }

    /// <summary>
    /// A formula the designer stores in a property; the designer hands these objects in.
    /// </summary>
    public interface IFormulaReferObject
    {
    }

    public interface IReferenceFormula
    {
        IEnumerable<LocatedObject<object>> GetFormulaReferObjects(LocationIndicator location);
    }

    public interface IPropertySearchable
    {
        IEnumerable<FindResultItem> EnumSearchableProperty(LocationIndicator location);
    }

    public class LocatedObject<T>
    {
        public LocatedObject(T obj, LocationIndicator location)
        {
            Object = obj;
            Location = location;
        }

        public T Object { get; }

        public LocationIndicator Location { get; }
    }

    /// <summary>
    /// The path of property names that leads to a value, shown in the designer's find results.
    /// </summary>
    public class LocationIndicator
    {
        private readonly IReadOnlyList<string> _properties;

        public LocationIndicator() : this(new string[0])
        {
        }

        private LocationIndicator(IReadOnlyList<string> properties)
        {
            _properties = properties;
        }

        public LocationIndicator AppendProperty(string propertyName)
        {
            return new LocationIndicator(_properties.Concat(new[] { propertyName }).ToList());
        }

        public override string ToString()
        {
            return string.Join("/", _properties);
        }
    }

    public class FindResultItem
    {
        public LocationIndicator Location { get; set; }

        public string Value { get; set; }
    }

    public static class PluginUtilities
    {
        private static readonly JsonSerializerSettings CloneSettings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>
        /// A deep copy made by writing the object out with its runtime types and reading it back.
        /// </summary>
        public static object CommonClone(object obj)
        {
            if (obj == null)
            {
                return null;
            }
            var json = JsonConvert.SerializeObject(obj, obj.GetType(), CloneSettings);
            return JsonConvert.DeserializeObject(json, obj.GetType(), CloneSettings);
        }
    }
}
