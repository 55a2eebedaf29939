/*
 * Defines the CSV import/export command, whose only setting is one ImportExportInfo, edited
 * through ListViewColumnsEditor. ImportExportInfo carries the direction, the target list view and
 * the column mapping. It also holds the format options, with defaults of comma, double-quote
 * qualifier, UTF-8 and csv.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GrapeCity.Forguncy.Commands;

namespace ImportExportCSV
{
    /// <summary>
    /// 导入CSV到表格或者从表格导出CSV的命令，设置都保存在 ImportExportInfo 中
    /// </summary>
    [Designer("ImportExportCSV.ImportExportCSVDesigner, ImportExportCSV")]
    public class ImportExportCSV : Command
    {
        public ImportExportInfo ImportExportInfo { get; set; } = new ImportExportInfo();
    }

    public class ImportExportCSVDesigner : CommandDesigner<ImportExportCSV>
    {
        public override ICommandEditor GetCommandEditor(IBuilderCommandContext context)
        {
            return new Controls.ListViewColumnsEditor(context);
        }
    }

    /// <summary>
    /// 列设置编辑器编辑的全部设置
    /// </summary>
    public class ImportExportInfo
    {
        public bool IsImportCSVOperation { get; set; }

        public string ListViewName { get; set; }

        public List<ColumnInfo> Columns { get; set; } = new List<ColumnInfo>();

        /// <summary>
        /// This is a verbatim literal, so the default is the four characters backslash, r,
        /// backslash, n, not a carriage return and line feed.
        /// </summary>
        public object LineDelimiter { get; set; } = @"\r\n";

        public object ColumnDelimiter { get; set; } = ",";

        public object EncodingType { get; set; } = "UTF-8";

        public object TextQualifier { get; set; } = "\"";

        public bool UseQualifierForAllFields { get; set; }

        public object FileExtension { get; set; } = "csv";
    }

    /// <summary>
    /// 一列的对应关系：表格列和CSV列序号（从1开始）
    /// </summary>
    public class ColumnInfo
    {
        public string ListViewColumn { get; set; }

        public int CSVColumnIndex { get; set; }
    }
}
