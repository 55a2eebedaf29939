using GrapeCity.Forguncy.Plugin;
using Newtonsoft.Json;
using System.Collections.Generic;

namespace PostDataToWebApi
{
    public class DataItem : System.ICloneable
    {
        public DataItem()
        {
        }
        public DataItem(string name, DataItemType dataItemType, object data)
        {
            this.Name = name;
            this.DataItemType = dataItemType;
            this.Data = data;
        }        
        public string Name { get; set; }
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public DataItemType DataItemType { get; set; }
        public object Data { get; set; }
        public object Clone()
        {
            return PluginUtilities.CommonClone(this) as DataItem;
        }
    }

    public class ObjectData : IContainsDataItems
    {
        public bool IsStringify { get; set; }
        public IEnumerable<DataItem> Data { get; set; }
    }
}
