/*
 * Hosts the advanced CSV settings dialog content. The constructor seeds a new
 * AdvancedSettingEditorViewModel from the column editor's view model and binds it to the grid. The
 * two button handlers then end the hosting window with a dialog result that the window's opener
 * reads.
 */
using ImportExportCSV.Common;
using System.Windows;
using System.Windows.Controls;

namespace ImportExportCSV.Controls
{
    /// <summary>
    /// AdvancedSettingEditor.xaml 的交互逻辑
    /// </summary>
    public partial class AdvancedSettingEditor : UserControl
    {
        private AdvancedSettingEditorViewModel _viewModel;
        public AdvancedSettingEditorViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
        }
        public AdvancedSettingEditor(ListViewColumnsEditorViewModel listViewColumnsEditorViewModel)
        {
            InitializeComponent();
            _viewModel = new AdvancedSettingEditorViewModel(listViewColumnsEditorViewModel);
            grid.DataContext = _viewModel;
        }

        private void OkBtn_click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // Setting DialogResult on a modal window also closes it, so a failed validation leaves
            // the dialog open for correction.
            if (ViewModel.Validate())
            {
                window.DialogResult = true;
            }

        }
        private void CancelBtn_click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            window.DialogResult = false;
            window.Close();
        }
    }
}
