/*
 * One request-header row: a Type formula property that offers a shared list of two suggested
 * header names, and a Value formula property.
 */
using System;
using System.Collections.Generic;
using ImportExportCSV.Controls;

namespace PostDataToWebApi.Controls
{
    public class RequestHeaderDataItems
    {
        static readonly List<string> HeaderTypeList = new List<string>() { "Authorization", "Content-Type" };
        public FormularPropertyBase Type { get; set; } = new FormularPropertyBase("Type") { RecommendedValues = HeaderTypeList };
        public FormularPropertyBase Value { get ; set; } = new FormularPropertyBase("Value");
    }
}
