/*
 * Holds the settings of two designer commands that take values out of JSON held in a cell. One
 * sends named properties to cells through CellInfo pairs; the other sends them to list view
 * columns through ListviewColumnInfo pairs. Both share the source cell, path and sample fields of
 * the base class. The Designer attribute names, as a type string, the designer class whose
 * GetCommandEditor supplies the editor.
 */
using System.Collections.Generic;
using System.ComponentModel;
using GrapeCity.Forguncy.Commands;
using JsonDataSource.Control;
using JsonDataSource.Properties;

namespace JsonDataSource
{
    /// <summary>
    /// Shared settings of the JSON commands: the cell holding the JSON, the path into it and the sample used in
    /// the designer.
    /// </summary>
    public abstract class JsonDataSourceCommandBase : Command
    {
        public object SourceCell { get; set; }

        public string JsonPath { get; set; }

        public string SampleJson { get; set; }
    }

    /// <summary>
    /// The string names SetJsonDataToCellCommandDesigner in this namespace and the JsonDataSource
    /// assembly, so renaming either one means changing it here too.
    /// </summary>
    [Designer("JsonDataSource.SetJsonDataToCellCommandDesigner, JsonDataSource")]
    public class SetJsonDataToCellCommand : JsonDataSourceCommandBase
    {
        public List<CellInfo> CellInfos { get; set; }

        /// <summary>
        /// The command shows its resource display name instead of its type name.
        /// </summary>
        public override string ToString()
        {
            return Resources.SetJsonDataToCellCommand_DisplayName;
        }
    }

    public class CellInfo
    {
        public string PropertyName { get; set; }

        public object Cell { get; set; }
    }

    [Designer("JsonDataSource.ImportJsonDataToListviewCommandDesigner, JsonDataSource")]
    public class ImportJsonDataToListviewCommand : JsonDataSourceCommandBase
    {
        public string Listview { get; set; }

        public List<ListviewColumnInfo> ListviewColumnInfos { get; set; }

        public override string ToString()
        {
            return Resources.ImportJsonDataToListviewCommand_DisplayName;
        }
    }

    public class ListviewColumnInfo
    {
        public string PropertyName { get; set; }

        public object ListViewColumnCell { get; set; }
    }

    public class SetJsonDataToCellCommandDesigner : CommandDesigner<SetJsonDataToCellCommand>
    {
        public override ICommandEditor GetCommandEditor(IBuilderCommandContext context)
        {
            return new SetJsonDataToCellCommandEditor();
        }
    }

    public class ImportJsonDataToListviewCommandDesigner : CommandDesigner<ImportJsonDataToListviewCommand>
    {
        public override ICommandEditor GetCommandEditor(IBuilderCommandContext context)
        {
            // Only the list view editor receives the builder context; the cell editor is made
            // without it.
            return new ImportJsonDataToListviewCommandEditor(context);
        }
    }
}
