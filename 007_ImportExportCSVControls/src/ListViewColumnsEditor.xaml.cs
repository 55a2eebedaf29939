/*
 * Provides the designer editor for the CSV import/export command. The control owns a
 * ListViewColumnsEditorViewModel bound to its grid, forwards the column list buttons to it, and
 * maps the host's Command and CommandScope onto the view model's model and scope. The advanced
 * link hides the editor's window and shows AdvancedSettingEditor modally. When that dialog closes
 * with a true result, its six settings are copied back before the parent is shown again. Validate
 * builds a command from the current model and runs the shared validation helper over it.
 */
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using ImportExportCSV.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ImportExportCSV.Controls
{
    /// <summary>
    /// ListViewColumnsEditor.xaml 的交互逻辑
    /// </summary>
    public partial class ListViewColumnsEditor : UserControl, ICommandEditor, ICommandEditorHasScrollBar, ICommandScopeCommandEditor
    {
        private ListViewColumnsEditorViewModel _viewModel;
        public ListViewColumnsEditor(IBuilderCommandContext context)
        {
            InitializeComponent();
            _viewModel = new ListViewColumnsEditorViewModel();
            _viewModel.Context = context;
            this.grid.DataContext = _viewModel;
        }

        public ListViewColumnsEditorViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }

        private void AddColumnButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ViewModel.AddNewColumn();
        }

        private void DeleteColumnButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ViewModel.DeleteSelectedColumn();
        }

        private void UpButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // The offset passed to the view model is -1 for up and 1 for down.
            this.ViewModel.MoveSelectedColumn(-1);
        }

        private void DownButton_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            this.ViewModel.MoveSelectedColumn(1);
        }

        public void AdvanceHyperlink_Click(object sender, System.Windows.RoutedEventArgs ev)
        {
            var parentWindow = Window.GetWindow(this);
            //构造一个窗体
            Window advanceWindow = new Window()
            {
                Title = _viewModel.IsImportCSVOperation ? Resource.ImportCSV_MoreOptionsSettingTitle : Resource.ExportCSV_MoreOptionsSettingTitle,
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                Name = "AdvancedSettingsDialog"
            };
            // The dialog edits its own wrapper objects, so nothing reaches this view model unless
            // the Closed handler below copies it back.
            AdvancedSettingEditor advancedSettingEditor = new AdvancedSettingEditor(_viewModel);

            //配置窗体参数
            advanceWindow.Content = advancedSettingEditor;
            advanceWindow.Closed += (object s, EventArgs e) =>
            {
                // Only a true result, which the OK button sets after validation passes, applies
                // the changes. Cancel or closing the window skips them.
                if (advanceWindow.DialogResult == true)
                {
                    _viewModel.ColumnDelimiter = advancedSettingEditor.ViewModel.ColumnDelimiter_Formula.Value;
                    _viewModel.LineDelimiter = advancedSettingEditor.ViewModel.LineDelimiter_Formula.Value;
                    _viewModel.EncodingType = advancedSettingEditor.ViewModel.EncodingType_Formula.Value;
                    _viewModel.TextQualifier = advancedSettingEditor.ViewModel.TextQualifier_Formula.Value;
                    _viewModel.UseQualifierForAllFields = advancedSettingEditor.ViewModel.UseQualifierForAllFields;
                    _viewModel.FileExtension = advancedSettingEditor.ViewModel.FileExtension_Formula.Value;
                }
                // The parent was hidden before the dialog opened, so it is shown again as a modal
                // window whatever the result.
                parentWindow.ShowDialog();
            };

            // Owner must be set before ShowDialog so that CenterOwner can place the dialog over
            // the editor's window.
            advanceWindow.Owner = parentWindow;
            advanceWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;

            //显示
            parentWindow.Hide();
            // Blocks until the advanced dialog closes; the Closed handler above runs before this
            // call returns.
            advanceWindow.ShowDialog();
        }

        private void ListView_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            // Focus entering any element inside a row selects that row, so the column buttons act
            // on the row being edited. A source that is not a Visual becomes null and selects
            // nothing.
            var control = GetListViewItem(e.OriginalSource as Visual);
            if (control != null)
                control.IsSelected = true;
        }

        private ListViewItem GetListViewItem(DependencyObject control)
        {
            while (control != null)
            {
                // 如果事件源是给定ListViewItem对象或者其子对象，
                // 则直接返回该对象，否则向上查找父级ListViewItem对象
                // 如果找不到该ListViewItem对象，则control参数最终为null值，
                // 即整个循环遍历完毕也没找到父级ListViewItem对象
                if (control is ListViewItem)
                    break;
                control = GetParent(control);
            }
            return control as ListViewItem;
        }

        private DependencyObject GetParent(DependencyObject element)
        {
            //可视树使用visual类型
            DependencyObject result = null;
            if (element is Visual)
            {
                result = VisualTreeHelper.GetParent(element);
            }
            // 如果result为null，则使用逻辑树再查找一次
            // 主要是有些非可视的元素，比如有些类型包含Content属性
            // 而Content属性对应的对象并不是Visual类型，而是一个普通类型
            // 这种情况使用VisualTreeHelper.GetParent是找不到父级元素的
            // 就需要使用逻辑树重新查找
            if (result == null)
            {
                result = System.Windows.LogicalTreeHelper.GetParent(element);
            }
            return result;
        }


        private void CSVColumnIndexTextBox_LostFocus(object sender, RoutedEventArgs e)
        {
            var textBox = sender as TextBox;
            if (textBox == null) return;

            // GetHasError is true when the binding could not accept the typed text, so the bound
            // index still holds its last accepted value.
            if (Validation.GetHasError(textBox))
            {
                MessageBox.Show(string.Format(Resource.ListViewColumnsEditor_ColumnIndexInvalid, textBox.Text));
                var cellViewModel = textBox.DataContext as ColumnCellViewModel;
                if (cellViewModel != null)
                {
                    // Writes a different value and then the stored one back, e.g. 3 becomes 2 and
                    // then 3. This gives two real changes instead of an assignment of an unchanged
                    // value, and the stored valid index stays the same afterwards.
                    int index = cellViewModel.CSVColumnIndex;
                    cellViewModel.CSVColumnIndex = index - 1;
                    cellViewModel.CSVColumnIndex = index;
                }
                return;
            }
        }

        public Command Command
        {
            get
            {
                // Each read builds a new command wrapping the view model's current model, so
                // callers get a fresh object every time.
                return new ImportExportCSV()
                {
                    ImportExportInfo = this.ViewModel.Model
                };
            }
            set
            {
                // A value that is not an ImportExportCSV sets the model to null.
                this.ViewModel.Model = (value as ImportExportCSV)?.ImportExportInfo;
            }

        }

        public CommandScope CommandScope
        {
            get
            {
                return this.ViewModel.CommandScope;
            }
            set
            {
                this.ViewModel.CommandScope = value;
            }
        }
        public bool Validate()
        {
            // Reads Command, so the checked object is the current model; a null model fails
            // without showing a message.
            var importExportInfo = (this.Command as ImportExportCSV)?.ImportExportInfo;
            if (importExportInfo == null) return false;

            // The helper supplies the message shown to the user when the settings are invalid.
            if (!ImportExportInfoValueValidateHelper.Validate(importExportInfo, out string errorMessage))
            {
                MessageBox.Show(errorMessage);
                return false;
            }

            return true;
        }
    }
}
