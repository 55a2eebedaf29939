/*
 * Enums and an interface describing structured post data. Each enum member carries a Description
 * string, and IContainsDataItems groups a collection of DataItem values with an IsStringify flag.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace PostDataToWebApi
{
    public enum DataItemType
    {
        [Description("DataItemType_ValueOrFormula")]
        ValueOrFormula,

        [Description("DataItemType_Object")]
        Object,

        /// <summary>
        /// Array and ListViewData are pinned to 4 and 5, while ValueOrFormula and Object take 0 and
        /// 1 implicitly.
        /// </summary>
        [Description("DataItemType_Array")]
        Array = 4,

        [Description("DataItemType_ListViewData")]
        ListViewData = 5,
    }

    public enum ArrayCountMode
    {
        [Description("ArrayCountMode_Auto")]
        Auto,
        [Description("ArrayCountMode_Count")]
        Count
    }

    public interface IContainsDataItems
    {
        bool IsStringify { get; set; }
        IEnumerable<DataItem> Data { get; set; }
    }
}
