/*
 * Code-behind for the editor dialog of the import-JSON-to-list-view command. It fills the view
 * model with the page's list view names and exposes the command through that view model. Validate
 * decides whether the dialog may close: it shows any hard error first, then asks the user to
 * confirm property names missing from the sample JSON. The sample JSON link opens a parse window,
 * and the JSON and property names accepted there are pushed back into the view model.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using JsonDataSource.Properties;

namespace JsonDataSource.Control
{
    /// <summary>
    /// Interaction logic for ImportJsonDataToListviewCommandEditor.xaml
    /// </summary>
    public partial class ImportJsonDataToListviewCommandEditor : UserControl, ICommandEditor, ICommandEditorHasScrollBar
    {
        private readonly ImportJsonDataToListviewCommandEditorViewModel _viewModel;
        public ImportJsonDataToListviewCommandEditor(IBuilderCommandContext context)
        {
            InitializeComponent();
            // The null-conditional calls leave ListViewNames null if the context returns no list
            // view infos for this page. The names are set before DataContext is assigned because
            // ListViewNames raises no change notification.
            var listviews = context.EnumAllListViewInfos(context.PageName)?.Select(l => l.ListViewName)?.ToList();
            _viewModel = new ImportJsonDataToListviewCommandEditorViewModel
            {
                ListViewNames = listviews
            };
            this.grid.DataContext = _viewModel;
        }

        public Command Command
        {
            get => _viewModel.Command;
            set => _viewModel.Command = value as ImportJsonDataToListviewCommand;
        }

        public bool Validate()
        {
            string MessageBoxTitle = JsonDataSource.Properties.Resources.ImportJsonDataToListviewCommand_DisplayName;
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

                // Clearing the flag after a Yes answer stops the question being asked again on a
                // later Validate call. It stays cleared until another property change sets it.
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
            window.ViewModel.MessageBoxTitle = JsonDataSource.Properties.Resources.ImportJsonDataToListviewCommand_DisplayName;
            if (window.ShowDialog() == true)
            {
                _viewModel.SampleJson = window.ViewModel.JsonString;
                // JsonPath is saved and reassigned around the replacement of JsonFullProperties,
                // which rebuilds JsonPathCollection. The path chosen before the dialog is
                // therefore what remains afterwards.
                var jsonPath = _viewModel.JsonPath;
                _viewModel.JsonFullProperties = window.ViewModel.PropertyNames == null ? null : new ObservableCollection<string>(window.ViewModel.PropertyNames);
                _viewModel.JsonPath = jsonPath;
            }
        }
    }
}
