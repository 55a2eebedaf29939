/*
 * Wraps one cell reference value for binding. Setting Value raises a change notification only when
 * the new object differs by reference. Each instance carries an EditorSettingMock whose
 * ShowSheetName flag is fixed at construction.
 */
namespace JsonDataSource.Control
{
    public class CellViewModel : ViewModelBase
    {
        private object _value;

        public CellViewModel(object value, bool showSheetName = false)
        {
            Value = value;
            EditorSetting = new EditorSettingMock { ShowSheetName = showSheetName };
        }

        public object Value
        {
            get => _value;
            set
            {
                if (_value != value)
                {
                    _value = value;
                    OnPropertyChanged(nameof(Value));
                }
            }
        }

        public EditorSettingMock EditorSetting { get; private set; }
    }

    public class EditorSettingMock
    {
        public bool ShowSheetName { get; set; }
    }
}
