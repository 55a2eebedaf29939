/*
 * Checks the column editor's settings in a fixed order: a list view must be chosen, at least one
 * column must exist, and every column needs a list view column. For imports, every CSV index must
 * also be 1 or more. Only the first failing check's message comes back.
 */
using System.Linq;

namespace ImportExportCSV.Common
{
    public static class ImportExportInfoValueValidateHelper
    {
        /// <summary>
        /// 检查编辑器中的设置，失败时 message 为资源中的提示
        /// </summary>
        public static bool Validate(ImportExportInfo info, out string message)
        {
            message = null;
            if (string.IsNullOrEmpty(info.ListViewName))
            {
                message = Resource.Validate_ListViewEmpty;
            }
            else if (info.Columns == null || info.Columns.Count == 0)
            {
                message = Resource.Validate_NoColumn;
            }
            else if (info.Columns.Any(c => string.IsNullOrEmpty(c.ListViewColumn)))
            {
                message = Resource.Validate_ListViewColumnEmpty;
            }
            else if (info.IsImportCSVOperation && info.Columns.Any(c => c.CSVColumnIndex < 1))
            {
                message = Resource.Validate_CSVColumnIndexInvalid;
            }
            return message == null;
        }
    }
}
