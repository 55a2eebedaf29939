/*
 * Drives the CSV import/export command's designer editors without a designer. LoadEditor binds a
 * ListViewColumnsEditorViewModel to a DesignerContext with two list views and to the command's
 * ImportExportInfo. The tests then work the view model as a user would and read the settings back
 * through a command. They cover adding, deleting and moving columns with the selection, an export
 * setup surviving the round trip, the starting values of the advanced settings view model and the
 * order in which Validate reports its rules.
 */
using System.Linq;
using ImportExportCSV;
using ImportExportCSV.Common;
using ImportExportCSV.Controls;
using Xunit;

namespace Plugins.Tests
{
    public class ImportExportCSVTests
    {
        /// <summary>
        /// Model comes from the command's ImportExportInfo, and the list view choices come from the
        /// context: Orders first, then Customers.
        /// </summary>
        private static ListViewColumnsEditorViewModel LoadEditor(ImportExportCSV.ImportExportCSV command)
        {
            return new ListViewColumnsEditorViewModel { Context = new DesignerContext("Orders", "Customers"), Model = command.ImportExportInfo };
        }

        [Fact]
        public void ConfigureAnImportAndReadItBack()
        {
            var editor = LoadEditor(new ImportExportCSV.ImportExportCSV());

            editor.IsImportCSVOperation = true;
            // Index 1 picks Customers, the second name the context gives.
            editor.ListViewName = editor.ListViewNames[1];
            editor.AddNewColumn();
            editor.AddNewColumn();
            editor.AddNewColumn();
            editor.Columns[0].ListViewColumn = "Name";
            editor.Columns[1].ListViewColumn = "Unused";
            editor.Columns[2].ListViewColumn = "City";
            editor.SelectedColumn = editor.Columns[1];
            // Deleting Unused leaves Name (CSV column 1) and City (CSV column 3). The asserted
            // numbers show that the indexes given on adding are not renumbered. The asserted order
            // shows that the selection lands on City, which two moves up bring to the top; the
            // second move, at the edge, changes nothing.
            editor.DeleteSelectedColumn();
            editor.MoveSelectedColumn(-1);
            editor.MoveSelectedColumn(-1);
            // The edited Model is passed through a fresh command's property and read back, so the
            // check covers what the command holds, not just the editor.
            var info = new ImportExportCSV.ImportExportCSV { ImportExportInfo = editor.Model }.ImportExportInfo;

            Assert.True(info.IsImportCSVOperation);
            Assert.Equal("Customers", info.ListViewName);
            Assert.Equal(new[] { ("City", 3), ("Name", 1) }, info.Columns.Select(c => (c.ListViewColumn, c.CSVColumnIndex)));
            // No delimiter was set, so a comma is the expected default.
            Assert.Equal(",", info.ColumnDelimiter);
        }

        [Fact]
        public void AnExportSurvivesTheRoundTrip()
        {
            var command = new ImportExportCSV.ImportExportCSV();
            command.ImportExportInfo.ListViewName = "Orders";
            command.ImportExportInfo.Columns.Add(new ColumnInfo { ListViewColumn = "Total", CSVColumnIndex = 2 });
            command.ImportExportInfo.ColumnDelimiter = ";";
            command.ImportExportInfo.UseQualifierForAllFields = true;

            // Here the command is set up first and the editor's Model is read back, checking that
            // loading the editor keeps every field.
            var info = LoadEditor(command).Model;

            Assert.False(info.IsImportCSVOperation);
            Assert.Equal("Orders", info.ListViewName);
            Assert.Equal(("Total", 2), (info.Columns.Single().ListViewColumn, info.Columns.Single().CSVColumnIndex));
            Assert.Equal(";", info.ColumnDelimiter);
            Assert.True(info.UseQualifierForAllFields);
        }

        [Fact]
        public void MovingPastTheEndsAndDeletingTheLastRowKeepAValidSelection()
        {
            var editor = LoadEditor(new ImportExportCSV.ImportExportCSV());
            editor.AddNewColumn();
            editor.AddNewColumn();

            // After two adds and one move down, the selection is expected on the last row.
            // Deleting that row should select the row now at the end, and deleting the only row
            // left leaves no selection and no columns.
            editor.MoveSelectedColumn(1);
            Assert.Same(editor.Columns[1], editor.SelectedColumn);
            editor.DeleteSelectedColumn();
            Assert.Same(editor.Columns[0], editor.SelectedColumn);
            editor.DeleteSelectedColumn();
            Assert.Null(editor.SelectedColumn);
            Assert.Empty(editor.Columns);
        }

        [Fact]
        public void AdvancedOptionsStartFromTheEditorValues()
        {
            var editor = LoadEditor(new ImportExportCSV.ImportExportCSV());
            editor.TextQualifier = "'";

            // The advanced settings start from the editor, so the qualifier just set must show.
            // Line delimiter, encoding and extension show their defaults, and the line delimiter
            // is the escaped four-character text, not an actual line break.
            var advanced = new AdvancedSettingEditorViewModel(editor);

            Assert.Equal("'", advanced.TextQualifier_Formula.Value);
            Assert.Equal(@"\r\n", advanced.LineDelimiter_Formula.Value);
            Assert.Equal("UTF-8", advanced.EncodingType_Formula.Value);
            Assert.Contains("csv", advanced.FileExtension_Formula.RecommendedValues);
        }

        [Fact]
        public void ValidateChecksEachRuleWithItsMessage()
        {
            var info = new ImportExportInfo { IsImportCSVOperation = true };
            string message;

            // Each step fixes the previous failure so the next rule's message appears: a list
            // view, at least one column, a list view column on every row, then a CSV index of at
            // least 1.
            Assert.False(ImportExportInfoValueValidateHelper.Validate(info, out message));
            Assert.Equal("请选择表格。", message);

            info.ListViewName = "Orders";
            Assert.False(ImportExportInfoValueValidateHelper.Validate(info, out message));
            Assert.Equal("请至少添加一列。", message);

            info.Columns.Add(new ColumnInfo { CSVColumnIndex = 0 });
            Assert.False(ImportExportInfoValueValidateHelper.Validate(info, out message));
            Assert.Equal("每一行都需要指定表格列。", message);

            info.Columns[0].ListViewColumn = "Total";
            Assert.False(ImportExportInfoValueValidateHelper.Validate(info, out message));
            Assert.Equal("导入时CSV列序号必须大于等于1。", message);

            // The index-of-at-least-1 rule holds only for imports, so the same column passes once
            // the operation is an export.
            info.IsImportCSVOperation = false;
            Assert.True(ImportExportInfoValueValidateHelper.Validate(info, out message));

            info.IsImportCSVOperation = true;
            info.Columns[0].CSVColumnIndex = 1;
            Assert.True(ImportExportInfoValueValidateHelper.Validate(info, out message));
            Assert.Null(message);
        }
    }
}
