/*
 * Holds editable copies of the CSV format options (line and column delimiters, encoding, text
 * qualifier, file extension) for the advanced settings dialog. Each option is wrapped in a
 * FormularPropertyBase, which carries the current value, a list of suggested choices and a control
 * name, and raises change notifications when either changes. The constructor seeds every wrapper
 * from the column editor's view model. Validate runs before the dialog is accepted, and the caller
 * copies the values back only on acceptance.
 */
using ImportExportCSV.Common;
using System.Collections.Generic;
using System.Windows;

namespace ImportExportCSV.Controls
{
    public class AdvancedSettingEditorViewModel : ViewModelBase
    {
        public bool IsImportCSVOperation { get; set; }
        /// <summary>
        /// These are suggested entries only; the escape sequences are stored as literal backslash
        /// text because verbatim strings do not interpret them.
        /// </summary>
        public List<string> LineDelimitersList { get; } = new List<string> { @"", @"\r\n", @"\r", @"\n" };
        public List<string> ColumnDelimitersList { get; } = new List<string> { @",", @"\t", @"|", @";" };
        public List<string> EncodingTypesList { get; } = new List<string> { "UTF-8", "GB2312", "ASCII", "Unicode", "Shift-JIS" };
        public List<string> TextQualifierList { get; } = new List<string> { "\"", "'" };
        public List<string> FileExtensionList { get; } = new List<string> { "csv", "tsv", "txt" };
        public FormularPropertyBase LineDelimiter_Formula { get; set; }
        public FormularPropertyBase ColumnDelimiter_Formula { get; set; }
        public FormularPropertyBase EncodingType_Formula { get; set; }
        public FormularPropertyBase TextQualifier_Formula { get; set; }
        public FormularPropertyBase FileExtension_Formula { get; set; }
        public bool UseQualifierForAllFields { get; set; }

        /// <summary>
        /// Qualifiers that Validate rejects. The comparison is whole-string equality, so a longer
        /// qualifier that merely contains one of these characters passes.
        /// </summary>
        private List<string> _unsupportedSymbolQualifier = new List<string> { "$", "(", ")", "*", "+", ".", "[", "?", "\\", "^", "{", "|" };
        public AdvancedSettingEditorViewModel(ListViewColumnsEditorViewModel listViewColumnsEditorViewModel)
        {
            this.IsImportCSVOperation = listViewColumnsEditorViewModel.IsImportCSVOperation;
            this.LineDelimiter_Formula = new FormularPropertyBase("RowSeperatorFormulaTextBox") { Value = listViewColumnsEditorViewModel.LineDelimiter, RecommendedValues = LineDelimitersList };
            this.ColumnDelimiter_Formula = new FormularPropertyBase("ColumnSeperatorFormulaTextBox") { Value = listViewColumnsEditorViewModel.ColumnDelimiter, RecommendedValues = ColumnDelimitersList };
            this.EncodingType_Formula = new FormularPropertyBase("EncodingFormulaTextBox") { Value = listViewColumnsEditorViewModel.EncodingType, RecommendedValues = EncodingTypesList };
            this.TextQualifier_Formula = new FormularPropertyBase("TextQualifierFormulaTextBox") { Value = listViewColumnsEditorViewModel.TextQualifier, RecommendedValues = TextQualifierList };
            this.FileExtension_Formula = new FormularPropertyBase("FileExtensionFormulaTextBox") { Value = listViewColumnsEditorViewModel.FileExtension, RecommendedValues = FileExtensionList };
            this.UseQualifierForAllFields = listViewColumnsEditorViewModel.UseQualifierForAllFields;
        }

        public bool Validate()
        {
            // The type pattern skips null and any non-string value, so those are accepted without
            // checking.
            if (TextQualifier_Formula.Value is string s && _unsupportedSymbolQualifier.IndexOf(s) != -1)
            {
                // The message lists every rejected symbol separated by spaces, followed by the
                // localized explanation.
                MessageBox.Show(string.Join(" ", _unsupportedSymbolQualifier) + Resource.UnsupportedSymbolQualifier);
                return false;
            }
            return true;
        }
    }

    public class FormularPropertyBase : ViewModelBase
    {
        private object _value;
        private IEnumerable<string> _recommendedValues;
        public FormularPropertyBase(string propName)
        {
            this.PropertyName = propName;
        }

        public object Value
        {
            get
            {
                return _value;
            }
            set
            {
                // Value is typed object, so != compares references. An equal string held in a
                // different instance still counts as a change and raises a notification.
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public IEnumerable<string> RecommendedValues
        {
            get
            {
                return _recommendedValues;
            }
            set
            {
                if (_recommendedValues != value)
                {
                    _recommendedValues = value;
                    OnPropertyChanged(nameof(RecommendedValues));
                }
            }
        }

        /// <summary>
        /// Fixed at construction; the view model passes a distinct text box name for each option.
        /// </summary>
        public string PropertyName { get; }
    }
}
