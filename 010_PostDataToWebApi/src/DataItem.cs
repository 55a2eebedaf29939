/*
 * Describes the tree of request data that a command sends. Each DataItem has a name, a kind and a
 * payload. The payload is an ObjectData or ArrayData holding child DataItems, a ListViewData pair,
 * or a single value or formula. Some callers branch on the kind and others on the payload's
 * runtime type, so the two must agree. The file also holds a header name/value pair and a helper
 * that tests whether a command scope runs on the server.
 */
using GrapeCity.Forguncy.Commands;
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
        /// <summary>
        /// The kind is written even when it has its default value, so a saved item always records
        /// it explicitly.
        /// </summary>
        [JsonProperty(DefaultValueHandling = DefaultValueHandling.Include)]
        public DataItemType DataItemType { get; set; }
        public object Data { get; set; }
        public object Clone()
        {
            return PluginUtilities.CommonClone(this);
        }

        /// <summary>
        /// 在查找结果中显示的名称，没有名称的根数据项显示为请求数据
        /// </summary>
        public string GetNameDisplay()
        {
            return string.IsNullOrEmpty(Name) ? Resources.LocationIndicator_PostData : Name;
        }
    }

    public class ObjectData : IContainsDataItems
    {
        public bool IsStringify { get; set; }
        public IEnumerable<DataItem> Data { get; set; }
    }

    public class ArrayData : IContainsDataItems
    {
        public bool IsStringify { get; set; }
        public IEnumerable<DataItem> Data { get; set; }
        /// <summary>
        /// Kept as object so it can hold a formula. It is only evaluated and parsed when CountMode
        /// is Count.
        /// </summary>
        public object Count { get; set; }
        public ArrayCountMode CountMode { get; set; }
    }

    public class ListViewData
    {
        public object ListViewName { get; set; }
        public object ColumnName { get; set; }
    }

    public static class DataItemHelper
    {
        /// <summary>
        /// 服务端命令、计划任务和工作流中的命令在服务器上执行
        /// </summary>
        public static bool CommandScopeInServerSide(CommandScope scope)
        {
            // The mask test is nonzero if any one of the four flags is present, so a scope that
            // mixes client and server flags still counts as server-side.
            return (scope & (CommandScope.Server | CommandScope.ExecutableInServer | CommandScope.Task | CommandScope.Workflow)) != 0;
        }
    }

    public class RequestHeaderSaveAndLoad
    {
        public object Type { get; set; }
        public object Value { get; set; }

        public string GetNameDisplay()
        {
            // A header with no Type gives a null display name.
            return Type?.ToString();
        }
    }
}
