/*
 * View model for the list of HTTP request headers, where each row pairs a type formula property
 * with a value formula property. SaveAndLoad converts between this editable list and a plain
 * RequestHeaderSaveAndLoad list used by the command. Validate checks the rows before the editor
 * accepts them.
 */
using System.Collections.ObjectModel;
using System.Linq;

namespace PostDataToWebApi.Controls
{
    public class HttpRequestHeaderViewModel : ViewModelBase
    {
        private ObservableCollection<RequestHeaderDataItems> _items { get; set; } = new ObservableCollection<RequestHeaderDataItems>();
        private RequestHeaderDataItems _selectedItem;
        public ObservableCollection<RequestHeaderDataItems> Items
        {
            get
            {
                return _items;
            }
            set
            {
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public System.Collections.Generic.List<RequestHeaderSaveAndLoad> SaveAndLoad
        {
            get
            {
                if (Items != null)
                {
                    // Builds a new list on every read from each row's current Type and Value.
                    return Items.Select(o => new RequestHeaderSaveAndLoad { Type = o.Type.Value, Value = o.Value.Value }).ToList();
                }
                return null;
            }
            set
            {
                // A null or empty list leaves the current Items as they are rather than clearing
                // them. A non-empty list replaces the whole collection and raises the Items
                // change.
                if (value != null && value.Count > 0)
                {
                    Items = new ObservableCollection<RequestHeaderDataItems>();
                    value.ForEach(
                        o =>
                        {
                            RequestHeaderDataItems requestHeaderDataItems = new RequestHeaderDataItems();
                            requestHeaderDataItems.Type.Value = o.Type;
                            requestHeaderDataItems.Value.Value = o.Value;
                            Items.Add(requestHeaderDataItems);
                        }
                        );
                }
            }
        }

        public RequestHeaderDataItems SelectedItem
        {
            get
            {
                // With no explicit selection, the first row is reported as selected without being
                // stored in _selectedItem.
                if (_selectedItem == null && _items.Count > 0)
                {
                    return _items[0];
                }
                return _selectedItem;
            }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged("SelectedItem");
                }
            }
        }

        public bool Validate()
        {
            // Repeated header types make the distinct count smaller than the row count. For
            // example, Authorization, Content-Type, Authorization gives 2 against 3 and fails
            // before the empty check runs.
            if(Items.Select(o => o.Type.Value).Distinct().Count() != Items.Count())
            {
                System.Windows.MessageBox.Show(Resources.CheckError_RequestHeadersDuplicated, Resources.PostDataCommand_Name);
                return false;
            }
            // Each row needs both a type and a value, and a null in either one shows the
            // empty-header message.
            if (Items.Any(o => o.Type.Value == null || o.Value.Value == null))
            {
                System.Windows.MessageBox.Show(Resources.CheckError_RequestHeadersEmpty, Resources.PostDataCommand_Name);
                return false;
            }
            return true;
        }

    }
}
