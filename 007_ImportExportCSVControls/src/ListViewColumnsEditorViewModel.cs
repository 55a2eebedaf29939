/*
 * Backs the column settings editor of the CSV command. Setting Model copies an ImportExportInfo
 * into notifying properties and row view models. Reading Model builds a fresh ImportExportInfo
 * from the current state, so edits never touch the object that was passed in. The add, delete and
 * move methods keep the selected row pointing at a row in the list whenever one exists.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using GrapeCity.Forguncy.Commands;
using ImportExportCSV.Common;

namespace ImportExportCSV.Controls
{
    /// <summary>
    /// 列设置编辑器的视图模型：Model 读入时填充各属性，读取时由各属性生成新的 ImportExportInfo
    /// </summary>
    public class ListViewColumnsEditorViewModel : ViewModelBase
    {
        /// <summary>
        /// The getter never returns this object; it only tests it for null to tell whether a model
        /// was ever given.
        /// </summary>
        private ImportExportInfo _model;
        private bool _isImportCSVOperation;
        private string _listViewName;
        private ColumnCellViewModel _selectedColumn;

        public IBuilderCommandContext Context { get; set; }

        public CommandScope CommandScope { get; set; }

        public ImportExportInfo Model
        {
            get
            {
                if (_model == null)
                {
                    // Before any model is set, reading gives null rather than defaults.
                    return null;
                }
                return new ImportExportInfo
                {
                    IsImportCSVOperation = IsImportCSVOperation,
                    ListViewName = ListViewName,
                    Columns = Columns.Select(c => new ColumnInfo { ListViewColumn = c.ListViewColumn, CSVColumnIndex = c.CSVColumnIndex }).ToList(),
                    LineDelimiter = LineDelimiter,
                    ColumnDelimiter = ColumnDelimiter,
                    EncodingType = EncodingType,
                    TextQualifier = TextQualifier,
                    UseQualifierForAllFields = UseQualifierForAllFields,
                    FileExtension = FileExtension
                };
            }
            set
            {
                _model = value;
                // Setting null clears the stored model but leaves every edited property as it was;
                // the next read then returns null.
                if (value == null)
                {
                    return;
                }
                IsImportCSVOperation = value.IsImportCSVOperation;
                ListViewName = value.ListViewName;
                Columns.Clear();
                // A null column list loads as no rows.
                foreach (var column in value.Columns ?? new List<ColumnInfo>())
                {
                    Columns.Add(new ColumnCellViewModel { ListViewColumn = column.ListViewColumn, CSVColumnIndex = column.CSVColumnIndex });
                }
                // The first row is selected, or null when there are none, so adding and deleting
                // start from a valid selection.
                SelectedColumn = Columns.FirstOrDefault();
                LineDelimiter = value.LineDelimiter;
                ColumnDelimiter = value.ColumnDelimiter;
                EncodingType = value.EncodingType;
                TextQualifier = value.TextQualifier;
                UseQualifierForAllFields = value.UseQualifierForAllFields;
                FileExtension = value.FileExtension;
            }
        }

        public bool IsImportCSVOperation
        {
            get { return _isImportCSVOperation; }
            set
            {
                if (_isImportCSVOperation != value)
                {
                    _isImportCSVOperation = value;
                    OnPropertyChanged(nameof(IsImportCSVOperation));
                }
            }
        }

        /// <summary>
        /// 当前页面上所有表格的名字
        /// </summary>
        public List<string> ListViewNames => Context?.EnumAllListViewInfos(Context.PageName)?.Select(l => l.ListViewName).ToList();

        public string ListViewName
        {
            get { return _listViewName; }
            set
            {
                if (_listViewName != value)
                {
                    _listViewName = value;
                    OnPropertyChanged(nameof(ListViewName));
                }
            }
        }

        public ObservableCollection<ColumnCellViewModel> Columns { get; } = new ObservableCollection<ColumnCellViewModel>();

        public ColumnCellViewModel SelectedColumn
        {
            get { return _selectedColumn; }
            set
            {
                if (_selectedColumn != value)
                {
                    _selectedColumn = value;
                    OnPropertyChanged(nameof(SelectedColumn));
                }
            }
        }

        /// <summary>
        /// These format options raise no change notification; they pass through Model unchanged.
        /// </summary>
        public object LineDelimiter { get; set; }

        public object ColumnDelimiter { get; set; }

        public object EncodingType { get; set; }

        public object TextQualifier { get; set; }

        public bool UseQualifierForAllFields { get; set; }

        public object FileExtension { get; set; }

        /// <summary>
        /// 在选中行之后加入新行（CSV列序号为新行的位置）并选中它
        /// </summary>
        public void AddNewColumn()
        {
            // IndexOf gives -1 with no selection, which makes index 0, and 0 is mapped to the end.
            // With rows A, B, C and B selected, index is 2, so the new row goes between B and C
            // with CSV index 3. With nothing selected, it is appended with CSV index 4. An empty
            // list gets its first row with CSV index 1.
            var index = Columns.IndexOf(SelectedColumn) + 1;
            if (index == 0)
            {
                index = Columns.Count;
            }
            // Other rows keep their CSV indexes; only the new row's index comes from its position.
            var column = new ColumnCellViewModel { CSVColumnIndex = index + 1 };
            Columns.Insert(index, column);
            SelectedColumn = column;
        }

        public void DeleteSelectedColumn()
        {
            var index = Columns.IndexOf(SelectedColumn);
            if (index < 0)
            {
                return;
            }
            Columns.RemoveAt(index);
            // The selection moves to the row that took the deleted one's place, or to the new last
            // row; for example, deleting index 2 of 3 rows selects index 1.
            SelectedColumn = Columns.Count == 0 ? null : Columns[System.Math.Min(index, Columns.Count - 1)];
        }

        /// <summary>
        /// 选中行上移（offset 为 -1）或下移（offset 为 1），越界时不动
        /// </summary>
        public void MoveSelectedColumn(int offset)
        {
            var index = Columns.IndexOf(SelectedColumn);
            var newIndex = index + offset;
            if (index < 0 || newIndex < 0 || newIndex >= Columns.Count)
            {
                return;
            }
            // Move keeps the same row object, so SelectedColumn still points at it, and no CSV
            // index changes with the order.
            Columns.Move(index, newIndex);
        }
    }

    /// <summary>
    /// 一行列设置：对应的表格列和CSV列序号
    /// </summary>
    public class ColumnCellViewModel : ViewModelBase
    {
        private string _listViewColumn;
        private int _csvColumnIndex;

        public string ListViewColumn
        {
            get { return _listViewColumn; }
            set
            {
                if (_listViewColumn != value)
                {
                    _listViewColumn = value;
                    OnPropertyChanged(nameof(ListViewColumn));
                }
            }
        }

        public int CSVColumnIndex
        {
            get { return _csvColumnIndex; }
            set
            {
                if (_csvColumnIndex != value)
                {
                    _csvColumnIndex = value;
                    OnPropertyChanged(nameof(CSVColumnIndex));
                }
            }
        }
    }
}
