/*
 * Holds one editable row made of a property name and a wrapped cell value. It re-raises the cell's
 * Value change as its own, so listeners on the row see cell edits.
 */
using System.ComponentModel;

namespace JsonDataSource.Control
{
    public class NameValuePairViewModel : ViewModelBase
    {
        private string _name;
        private CellViewModel _value;

        public NameValuePairViewModel(string name, object value)
        {
            Name = name;
            Value = new CellViewModel(value);
            Value.PropertyChanged += OnValueChanged;
        }

        private void OnValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // nameof(Value) here names this class's property, whose text matches the CellViewModel
            // property being forwarded.
            if (e.PropertyName == nameof(Value))
            {
                OnPropertyChanged(e.PropertyName);
            }
        }

        public string Name
        {
            get => _name;
            set
            {
                if (_name != value)
                {
                    _name = value;
                    OnPropertyChanged(nameof(Name));
                }
            }
        }

        public CellViewModel Value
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

        public bool IsEmpty()
        {
            // A row is empty only when the name is null or empty and the cell value is null. An
            // empty-string value still counts as content.
            if (string.IsNullOrEmpty(Name) && Value?.Value == null)
            {
                return true;
            }

            return false;
        }
    }
}
