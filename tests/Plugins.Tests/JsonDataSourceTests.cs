/*
 * Tests the JSON data source editors by working their view models directly. SetSample and AddRow
 * do what the sample dialog and the name/value grid do, and each test then reads the command
 * behind the editor. The tests cover filling, deleting and moving rows, how property names and
 * paths come from the sample JSON and narrow under a chosen path, the order of validation
 * messages, the confirm question for names missing from the sample, and JsonParseHelper by itself.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JsonDataSource;
using JsonDataSource.Control;
using Newtonsoft.Json;
using Xunit;

namespace Plugins.Tests
{
    public class JsonDataSourceTests
    {
        /// <summary>
        /// Holds a number, an array of objects and one nested object, which gives the full names
        /// total, data, data.id, data.owner and data.owner.name and the paths data and data.owner.
        /// </summary>
        private const string Sample = "{ \"total\": 2, \"data\": [ { \"id\": 1, \"owner\": { \"name\": \"a\" } }, { \"id\": 2 } ] }";

        /// <summary>
        /// What the editor does when the sample JSON dialog closes with OK.
        /// </summary>
        private static void SetSample(JsonDataSourceCommandViewModel editor, string json)
        {
            editor.SampleJson = json;
            // The path is read first and set again after the name list is replaced, in that order,
            // so the chosen path outlives the new names.
            var jsonPath = editor.JsonPath;
            editor.JsonFullProperties = new ObservableCollection<string>(JsonParseHelper.GetPropertyNames(json));
            editor.JsonPath = jsonPath;
        }

        private static void AddRow(NameAndValuePairsEditorViewModel rows, string name, object value)
        {
            // The row list is expected to end in a blank row; filling that row adds it, and the
            // list grows a new blank row.
            var blank = rows.Pairs.Last();
            blank.Name = name;
            blank.Value.Value = value;
        }

        [Fact]
        public void SetJsonDataToCells()
        {
            var editor = new SetJsonDataToCellCommandEditorViewModel { Command = new SetJsonDataToCellCommand() };
            var rows = editor.ListviewViewModel;

            editor.SourceCell.Value = "=A1";
            SetSample(editor, Sample);
            AddRow(rows, "total", "=B1");
            AddRow(rows, "data", "=B2");
            AddRow(rows, "removed", "=B3");
            // After three adds the rows are total, data, removed and a blank row. Deleting index 2
            // and moving data up leaves data, total and the blank row, which gives the count of 3
            // and CellInfos holding data then total, without the blank row.
            rows.SelectedPair = rows.Pairs[2];
            rows.DeleteSelectedPair();
            rows.SelectedPair = rows.Pairs[1];
            rows.MoveUpSelectedPair();
            var command = (SetJsonDataToCellCommand)editor.Command;

            Assert.Equal(3, rows.Pairs.Count);
            Assert.True(rows.Pairs.Last().IsEmpty());
            Assert.Null(editor.Validate());
            Assert.Null(editor.CheckToBeConfirmedMessage());
            Assert.Equal("=A1", command.SourceCell);
            Assert.Equal(Sample, command.SampleJson);
            Assert.Equal(new[] { ("data", "=B2"), ("total", "=B1") }, command.CellInfos.Select(c => (c.PropertyName, (string)c.Cell)));
            Assert.Equal("Set JSON data to cells", command.ToString());
        }

        [Fact]
        public void ImportJsonDataToAListViewWithAPathThatNarrowsTheNames()
        {
            var editor = new ImportJsonDataToListviewCommandEditorViewModel { ListViewNames = new List<string> { "Orders" } };
            editor.Command = new ImportJsonDataToListviewCommand { SourceCell = "=A1" };

            SetSample(editor, Sample);
            // With path data, names are taken relative to the array's elements, so the row list
            // offers id, owner and owner.name instead of the full names.
            editor.JsonPath = "data";
            AddRow(editor.ListviewViewModel, "owner.name", "=Orders.Owner");
            // Validate runs before a list view is chosen, so it returns the list view message;
            // once one is chosen it returns null.
            var missingListView = editor.Validate();
            editor.Listview = editor.ListViewNames[0];
            var command = (ImportJsonDataToListviewCommand)editor.Command;

            Assert.Equal(new[] { "id", "owner", "owner.name" }, editor.ListviewViewModel.JsonProperties);
            Assert.Equal("Choose a list view.", missingListView);
            Assert.Null(editor.Validate());
            Assert.Equal("Orders", command.Listview);
            Assert.Equal("data", command.JsonPath);
            Assert.Equal(("owner.name", "=Orders.Owner"), (command.ListviewColumnInfos.Single().PropertyName, (string)command.ListviewColumnInfos.Single().ListViewColumnCell));
        }

        [Fact]
        public void ASampleFromTheCommandGivesNamesAndPathsAndBadJsonIsDropped()
        {
            var valid = new SetJsonDataToCellCommandEditorViewModel { Command = new SetJsonDataToCellCommand { SampleJson = Sample } };
            // Invalid sample text is expected to be dropped when the editor loads, leaving
            // SampleJson and the name list null without any exception.
            var invalid = new SetJsonDataToCellCommandEditorViewModel { Command = new SetJsonDataToCellCommand { SampleJson = "{ not json" } };

            Assert.Equal(new[] { "total", "data", "data.id", "data.owner", "data.owner.name" }, valid.JsonFullProperties);
            Assert.Equal(new[] { "data", "data.owner" }, valid.JsonPathCollection);
            Assert.Null(invalid.SampleJson);
            Assert.Null(invalid.JsonFullProperties);
        }

        [Fact]
        public void ValidationReportsEachMistake()
        {
            var editor = new SetJsonDataToCellCommandEditorViewModel { Command = new SetJsonDataToCellCommand() };
            var rows = editor.ListviewViewModel;

            // Each fix uncovers the next message in order: source cell, at least one row, a cell
            // on every row, then no cell used twice (both rows here use =B1).
            Assert.Equal("Choose the cell that holds the JSON data.", editor.Validate());
            editor.SourceCell.Value = "=A1";
            Assert.Equal("Add at least one row to Target cells.", editor.Validate());
            AddRow(rows, "total", null);
            Assert.Equal("Every row needs a Cell.", editor.Validate());
            rows.Pairs[0].Value.Value = "=B1";
            AddRow(rows, "data", "=B1");
            Assert.Equal("Each Cell may be used only once.", editor.Validate());
        }

        [Fact]
        public void NamesMissingFromTheSampleAreAskedOnceUntilTheNextEdit()
        {
            var editor = new SetJsonDataToCellCommandEditorViewModel { Command = new SetJsonDataToCellCommand { SourceCell = "=A1", SampleJson = Sample } };
            // Every name here appears in the sample, so there is nothing to confirm.
            Assert.Null(editor.CheckToBeConfirmedMessage());

            editor.JsonPath = "items";
            AddRow(editor.ListviewViewModel, "price", "=B1");
            // Neither the path items nor the name price is in the sample, so both are listed after
            // the question line, path first, one per line.
            var message = editor.CheckToBeConfirmedMessage();
            // Clearing ShouldConfirm stands for the user accepting, and it silences the question
            // until a name changes; renaming price to cost asks again, and the list ends with
            // cost.
            editor.ShouldConfirm = false;
            var afterConfirm = editor.CheckToBeConfirmedMessage();
            editor.ListviewViewModel.Pairs[0].Name = "cost";

            Assert.Equal("These names are not in the sample JSON. Save anyway?\nitems\nprice".Replace("\n", System.Environment.NewLine), message);
            Assert.Null(afterConfirm);
            Assert.EndsWith("cost", editor.CheckToBeConfirmedMessage());
        }

        [Fact]
        public void JsonParseHelperNamesNestedAndArrayPropertiesAndRejectsInvalidText()
        {
            // Arrays are looked through, nested ones too, and a name reached through several
            // elements, c here, is listed once under its dotted path.
            Assert.Equal(new[] { "a", "a.b", "list", "list.c" }, JsonParseHelper.GetPropertyNames("{ \"a\": { \"b\": 1 }, \"list\": [ [ { \"c\": 1 } ], { \"c\": 2 } ] }"));
            // A top-level array gives its elements' names with no prefix.
            Assert.Equal(new[] { "id" }, JsonParseHelper.GetPropertyNames("[ { \"id\": 1 } ]"));
            Assert.ThrowsAny<JsonException>(() => JsonParseHelper.GetPropertyNames("not json"));
            Assert.Equal("a.b", JsonParseHelper.GetParentName("a.b.c"));
            // GetParentName drops the last dotted part, and a name with one part gives the empty
            // string.
            Assert.Equal("", JsonParseHelper.GetParentName("a"));
        }
    }
}
