/*
 * Backs the sample JSON dialog, which binds to its own view model. OK turns the entered text into
 * property names through JsonParseHelper. A parse error is shown in a message box titled
 * MessageBoxTitle and leaves the dialog open.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace JsonDataSource.Control
{
    /// <summary>
    /// The sample JSON dialog: OK keeps the dialog open on text that is not JSON, else closes it with the
    /// sample's property names.
    /// </summary>
    public partial class ParseJsonDataWindow : Window
    {
        public ParseJsonDataWindow()
        {
            InitializeComponent();
            // The ViewModel initializer has already run, so the binding gets a live object.
            DataContext = ViewModel;
        }

        public ParseJsonDataWindowViewModel ViewModel { get; } = new ParseJsonDataWindowViewModel();

        private void OkButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Blank or whitespace-only text gives null names, not an empty list, and still
                // closes the dialog as OK.
                ViewModel.PropertyNames = string.IsNullOrWhiteSpace(ViewModel.JsonString) ? null : JsonParseHelper.GetPropertyNames(ViewModel.JsonString);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ViewModel.MessageBoxTitle);
                return;
            }
            DialogResult = true;
        }
    }

    public class ParseJsonDataWindowViewModel : ViewModelBase
    {
        private string _jsonString;

        public string JsonString
        {
            get => _jsonString;
            set
            {
                if (value != _jsonString)
                {
                    _jsonString = value;
                    OnPropertyChanged();
                }
            }
        }

        public string MessageBoxTitle { get; set; }

        public List<string> PropertyNames { get; set; }
    }
}
