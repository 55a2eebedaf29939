/*
 * Keeps an editable list of name/value rows and its selection, ending with one blank row for the
 * user to fill. Adding, removing, moving or clearing rows, and edits to a row's name or value,
 * raise ItemsChanged. Row edits also append a new blank row once the last row is filled.
 * ValidPairs reads or replaces the non-empty rows, Validate checks them, and
 * GetNonexistentPropertyNames compares row names with JsonProperties supplied from outside.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JsonDataSource.Properties;

namespace JsonDataSource.Control
{
    public class NameAndValuePairsEditorViewModel : ViewModelBase
    {
        private string _title;
        private string _nameColumnTitle;
        private string _valueColumnTitle;
        private ObservableCollection<string> _jsonProperties;
        private ObservableCollection<NameValuePairViewModel> _pairs;
        private NameValuePairViewModel _selectedPair;

        public string Title
        {
            get => _title;
            set
            {
                if (value != _title)
                {
                    _title = value;
                    OnPropertyChanged(nameof(Title));
                }
            }
        }

        public string NameColumnTitle
        {
            get => _nameColumnTitle;
            set
            {
                if (value != _nameColumnTitle)
                {
                    _nameColumnTitle = value;
                    OnPropertyChanged(nameof(NameColumnTitle));
                }
            }
        }

        public string ValueColumnTitle
        {
            get => _valueColumnTitle;
            set
            {
                if (value != _valueColumnTitle)
                {
                    _valueColumnTitle = value;
                    OnPropertyChanged(nameof(ValueColumnTitle));
                }
            }
        }

        public ObservableCollection<string> JsonProperties
        {
            get => _jsonProperties;
            set
            {
                if (value != _jsonProperties)
                {
                    _jsonProperties = value;
                    OnPropertyChanged(nameof(JsonProperties));
                }
            }
        }

        public IEnumerable<NameValuePairViewModel> ValidPairs 
        {
            // This is a deferred query, so every enumeration re-reads Pairs. A row counts as valid
            // unless both its name and its cell value are empty.
            get => Pairs.Where(p => !p.IsEmpty());
            set
            {
                // Assigning rebuilds the list: Clear raises CollectionChanged, and each incoming
                // row is copied into a new, subscribed pair from its name and cell value.
                Pairs.Clear();
                if (value != null)
                {
                    foreach (var item in value)
                    {
                        AddNewPair(item.Name, item.Value?.Value);
                    }
                }

                if (NeedAddNewPair())
                {
                    AddNewPair();
                }

                // Pairs cannot be empty here, because NeedAddNewPair returns true for an empty
                // list, so index 0 exists.
                SelectedPair = Pairs[0];
            }
        }

        public ObservableCollection<NameValuePairViewModel> Pairs
        {
            get
            {
                if (_pairs == null)
                {
                    _pairs = new ObservableCollection<NameValuePairViewModel>();
                    _pairs.CollectionChanged += (sender, e) => OnItemsChanged();
                }
                
                return _pairs;
            }
        }
        
        public NameValuePairViewModel SelectedPair
        {
            get => _selectedPair;
            set
            {
                if (_selectedPair != value)
                {
                    _selectedPair = value;
                    OnPropertyChanged(nameof(SelectedPair));
                }
            }
        }

        public void AddNewPair(string name = null, object value = null, bool selectNewItem = false)
        {
            var pair = new NameValuePairViewModel(name, value);
            // The subscription lets name or cell edits in the new row keep the trailing blank row
            // and raise ItemsChanged.
            pair.PropertyChanged += Item_ItemChanged;
            Pairs.Add(pair);

            if (selectNewItem)
            {
                SelectedPair = pair;
            }
        }

        private void Item_ItemChanged(object sender, EventArgs e)
        {
            if (NeedAddNewPair())
            {
                AddNewPair();            
            }

            OnItemsChanged();
        }

        private bool NeedAddNewPair()
        {
            // Returns true for an empty list or when the last row has content. For example, typing
            // a name into the final blank row makes it non-empty, so a new blank row follows.
            return Pairs.Count == 0 || !Pairs.Last().IsEmpty();
        }

        public void DeleteSelectedPair()
        {
            if (SelectedPair == null)
            {
                return;
            }

            var index = Pairs.IndexOf(SelectedPair);
            SelectedPair.PropertyChanged -= Item_ItemChanged;
            Pairs.Remove(SelectedPair);

            // The list is never left without its trailing blank row; a new one is added and selected.
            if (NeedAddNewPair())
            {
                AddNewPair(selectNewItem: true);
                return;
            }

            // Clamping keeps the index in range. An index of -1, from a pair not in the list,
            // becomes 0. With [A, B, blank], deleting B at index 1 gives [A, blank] and selects
            // the blank row at 1.
            index = Math.Max(0, index);
            index = Math.Min(Pairs.Count - 1, index);
            SelectedPair = Pairs[index];
        }

        public void MoveUpSelectedPair()
        {
            MoveSelectedPair(moveUp: true);
        }

        public void MoveDownSelectedPair()
        {
            MoveSelectedPair(moveUp: false);
        }

        private void MoveSelectedPair(bool moveUp)
        {
            if (SelectedPair == null)
            {
                return;
            }

            var index = Pairs.IndexOf(SelectedPair);
            if (index < 0)
            {
                return;
            }

            // && binds tighter than ||, so this stops the first row moving up and the last row
            // moving down.
            if (moveUp && index == 0 || !moveUp && index == Pairs.Count - 1)
            {
                return;
            }

            var offset = moveUp ? -1 : 1;
            // Moving the blank row up, for example [A, blank] to [blank, A], leaves A last, so the
            // check below gives [blank, A, blank].
            Pairs.Move(index, index + offset);

            // A filled row moved to the end gets a blank row appended after it.
            if (NeedAddNewPair())
            {
                AddNewPair();
            }
        }

        public event EventHandler ItemsChanged;
        private void OnItemsChanged()
        {
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        public string Validate()
        {
            var validPairs = ValidPairs;
            // The checks run in order and the first failure is returned. The messages are
            // formatted with Title and ValueColumnTitle, so the owning view model must set those.
            if (validPairs.Count() == 0)
            {
                return string.Format(Resources.ListviewEditor_Error_NoValidRow, Title);
            }

            // Only a null value or the string "" counts as empty here. A row with a value but no
            // name still passes.
            if (validPairs.Any(p => p.Value?.Value == null || Object.Equals(p.Value?.Value, "")))
            {
                return string.Format(Resources.ListviewEditor_Error_EmptyValueColumn, ValueColumnTitle);
            }
            
            // Values are compared by ToString, which the previous check guarantees is non-null.
            // For example, two rows with value "A1" give 1 distinct value out of 2 and fail.
            if (validPairs.Select(p => p.Value.Value.ToString()).Distinct().Count() != validPairs.Count())
            {
                return string.Format(Resources.ListviewEditor_Error_RepeatedItem, ValueColumnTitle);
            }
            
            return null;
        }

        public IEnumerable<string> GetNonexistentPropertyNames()
        {
            if (JsonProperties == null || JsonProperties.Count == 0)
            {
                // Null tells callers there is nothing to compare against. An empty result instead
                // means every name was found.
                return null;
            }

            return ValidPairs.Select(p => p.Name).Where(n => !JsonProperties.Contains(n));
        }
    }
}
