/*
 * Specialises the shared JSON command view model for importing into a list view. It labels the
 * rows editor for a property-to-column mapping and converts between those rows and
 * ListviewColumnInfo entries. It also adds a required target list view to validation.
 */
using System.Collections.Generic;
using System.Linq;
using JsonDataSource.Properties;

namespace JsonDataSource.Control
{
    public class ImportJsonDataToListviewCommandEditorViewModel : JsonDataSourceCommandViewModel
    {
        private string _listview;
        public ImportJsonDataToListviewCommandEditorViewModel() : base()
        {
            ListviewViewModel.Title = Resources.ImportJsonDataToListviewCommand_Columns;
            ListviewViewModel.NameColumnTitle = Resources.ImportJsonDataToListviewCommand_Columns_Property;
            ListviewViewModel.ValueColumnTitle = Resources.ImportJsonDataToListviewCommand_Columns_Column;
        }

        protected override JsonDataSourceCommandBase CreateCommand()
        {
            var command = new ImportJsonDataToListviewCommand();
            // Only ValidPairs are written, so the trailing blank row and any fully empty row are
            // dropped. Each column cell is the raw value held by the row's CellViewModel.
            command.Listview = Listview;
            command.ListviewColumnInfos = ListviewViewModel.ValidPairs.Select(i => new ListviewColumnInfo
            {
                PropertyName = i.Name,
                ListViewColumnCell = i.Value?.Value
            }).ToList();

            return command;
        }

        protected override void InitByCommand(JsonDataSourceCommandBase command)
        {
            var c = command as ImportJsonDataToListviewCommand;
            Listview = c.Listview;
            // A null column list hands null to ValidPairs, which leaves just one blank row,
            // selected.
            ListviewViewModel.ValidPairs = c.ListviewColumnInfos?.Select(p => new NameValuePairViewModel(p.PropertyName, p.ListViewColumnCell));
        }

        public string Listview
        {
            get => _listview;
            set
            {
                if (value != _listview)
                {
                    _listview = value;
                    // The base class's overridden OnPropertyChanged also sets ShouldConfirm, so
                    // changing the list view counts as an edit.
                    OnPropertyChanged();
                }
            }
        }
        public List<string> ListViewNames { get; set; }

        public override string Validate()
        {
            var error = base.Validate();
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }

            // This check runs only after the base checks pass, so a missing source cell or bad
            // rows are reported before a missing list view.
            if (string.IsNullOrEmpty(Listview))
            {
                return Resources.ImportJsonDataToListviewCommand_Error_Listview_Empty;
            }

            return null;
        }
    }
}
