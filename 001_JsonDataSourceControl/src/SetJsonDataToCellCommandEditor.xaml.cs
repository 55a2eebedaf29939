/*
 * Code-behind for the editor dialog of the set-JSON-to-cell command, with
 * SetJsonDataToCellCommandEditorViewModel as the grid's data context. Validate reports the first
 * hard error and refuses to close. It then asks the user to confirm any JSON path or property name
 * missing from the sample JSON. The sample JSON link lets the user enter and parse JSON; on
 * acceptance the JSON and its property names are stored.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Forguncy.Commands;
using JsonDataSource.Properties;

namespace JsonDataSource.Control
{
    /// <summary>
    /// Interaction logic for SetJsonDataToCellCommandEditor.xaml
    /// </summary>
    public partial class SetJsonDataToCellCommandEditor : UserControl, ICommandEditor, ICommandEditorHasScrollBar
    {
        private readonly SetJsonDataToCellCommandEditorViewModel _viewModel;
        public SetJsonDataToCellCommandEditor()
        {
            InitializeComponent();
            _viewModel = new SetJsonDataToCellCommandEditorViewModel();
            this.grid.DataContext = _viewModel;
        }

        public Command Command
        {
            get => _viewModel.Command;
            // The view model's setter loads the source cell, path, sample JSON and rows. The
            // getter builds a new command from the current state on each read.
            set => _viewModel.Command = value as SetJsonDataToCellCommand;
        }

        public bool Validate()
        {
            string MessageBoxTitle = JsonDataSource.Properties.Resources.SetJsonDataToCellCommand_DisplayName;
            var error = _viewModel.Validate();
            if (!string.IsNullOrEmpty(error))
            {
                MessageBox.Show(error, MessageBoxTitle);
                return false;
            }

            var message = _viewModel.CheckToBeConfirmedMessage();
            if (!string.IsNullOrEmpty(message))
            {
                if (MessageBox.Show(message, MessageBoxTitle, MessageBoxButton.YesNo) == MessageBoxResult.No)
                {
                    return false;
                }

                // After a Yes answer the question is not repeated on the next Validate, unless a
                // later property change sets the flag again.
                _viewModel.ShouldConfirm = false;
            }

            return true;
        }

        private void SampleJsonHyperlink_Click(object sender, RoutedEventArgs e)
        {
            var window = new ParseJsonDataWindow
            {
                Title = JsonDataSource.Properties.Resources.SetSampleJson_Title,
                ShowInTaskbar = false
            };
            
            window.ViewModel.JsonString = _viewModel.SampleJson;
            window.ViewModel.MessageBoxTitle = JsonDataSource.Properties.Resources.SetJsonDataToCellCommand_DisplayName;
            if (window.ShowDialog() == true)
            {
                _viewModel.SampleJson = window.ViewModel.JsonString;
                // The current path is restored after JsonFullProperties is replaced, since that
                // replacement rebuilds the path choices and the filtered property names.
                var jsonPath = _viewModel.JsonPath;
                _viewModel.JsonFullProperties = window.ViewModel.PropertyNames == null ? null : new ObservableCollection<string>(window.ViewModel.PropertyNames);
                _viewModel.JsonPath = jsonPath;
            }
        }
    }
}
