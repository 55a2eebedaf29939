using System;
using System.Collections.Generic;

namespace PostDataToWebApi.Controls
{
    public class RequestHeaderDataItems
    {
        /// <summary>
        /// Suggested header names for the Type field.
        /// </summary>
        static readonly List<object> HeaderTypeList = new List<object>() { "Authorization", "Content-Type" };
        public FormulaProperty Type { get; set; } = new FormulaProperty("Type", HeaderTypeList);
        public FormulaProperty Value { get ; set; } = new FormulaProperty("Value", null);
    }
}
