/*
 * Edits one request data item as a tree. Each node has a name, a type and a value, and object and
 * array nodes hold child nodes of this same class. The constructor reads a DataItem recursively,
 * choosing which fields to fill by the runtime type of its Data. Model walks the tree back into
 * new DataItem objects using the current DataItemType. Fields of other types stay in memory when
 * the type changes, but only the chosen type's fields are written out.
 */
using GrapeCity.Forguncy.Commands;
using ImportExportCSV.Controls;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;

namespace PostDataToWebApi.Controls
{
    /// <summary>
    /// 编辑一个数据项：名称、类型和值；对象和数组的子项也是 EditDataViewModel
    /// </summary>
    public class EditDataViewModel : ViewModelBase
    {
        private DataItemType _dataItemType;
        private EditDataViewModel _selectedItem;

        public EditDataViewModel(DataItem dataItem, IBuilderCommandContext context, CommandScope scope)
        {
            Context = context;
            Scope = scope;
            Name = dataItem?.Name;
            // With a null item the node starts as a blank ValueOrFormula entry; the field is set
            // directly, so no change is raised while constructing.
            _dataItemType = dataItem?.DataItemType ?? DataItemType.ValueOrFormula;
            // A null Data matches no typed case and falls to default, storing null as the value.
            switch (dataItem?.Data)
            {
                case ObjectData objectData:
                    IsStringify = objectData.IsStringify;
                    LoadItems(objectData.Data);
                    break;
                case ArrayData arrayData:
                    IsStringify = arrayData.IsStringify;
                    Count = arrayData.Count;
                    CountMode = arrayData.CountMode;
                    LoadItems(arrayData.Data);
                    break;
                case ListViewData listViewData:
                    ListViewName.Value = listViewData.ListViewName;
                    ColumnName.Value = listViewData.ColumnName;
                    break;
                default:
                    Value.Value = dataItem?.Data;
                    break;
            }
        }

        public IBuilderCommandContext Context { get; }

        public CommandScope Scope { get; }

        public DataItem Model
        {
            get
            {
                object data;
                // The switch uses DataItemType, not the type Data was loaded as; after a change
                // from Array to ValueOrFormula, Value.Value is written and the children are left
                // out.
                switch (DataItemType)
                {
                    case DataItemType.Object:
                        // Children become DataItems recursively through their own Model.
                        data = new ObjectData { IsStringify = IsStringify, Data = Items.Select(i => i.Model).ToList() };
                        break;
                    case DataItemType.Array:
                        data = new ArrayData { IsStringify = IsStringify, Data = Items.Select(i => i.Model).ToList(), Count = Count, CountMode = CountMode };
                        break;
                    case DataItemType.ListViewData:
                        data = new ListViewData { ListViewName = ListViewName.Value, ColumnName = ColumnName.Value };
                        break;
                    default:
                        data = Value.Value;
                        break;
                }
                return new DataItem(Name, DataItemType, data);
            }
        }

        public string Name { get; set; }

        public DataItemType DataItemType
        {
            get { return _dataItemType; }
            set
            {
                if (_dataItemType != value)
                {
                    _dataItemType = value;
                    OnPropertyChanged(nameof(DataItemType));
                    // HasItems is derived from the type, so its change is raised too, for anything
                    // bound to it.
                    OnPropertyChanged(nameof(HasItems));
                }
            }
        }

        /// <summary>
        /// 表格列数据只能在浏览器中取得，所以服务端执行时不提供这个类型
        /// </summary>
        public IEnumerable<KeyValuePair<DataItemType, string>> DataItemTypes =>
            Options(Enum.GetValues<DataItemType>().Where(t => t != DataItemType.ListViewData || !DataItemHelper.CommandScopeInServerSide(Scope)));

        public IEnumerable<KeyValuePair<ArrayCountMode, string>> CountModes => Options(Enum.GetValues<ArrayCountMode>());

        public bool HasItems => DataItemType == DataItemType.Object || DataItemType == DataItemType.Array;

        public FormularPropertyBase Value { get; } = new FormularPropertyBase("Value");

        public bool IsStringify { get; set; }

        public object Count { get; set; }

        public ArrayCountMode CountMode { get; set; }

        public FormularPropertyBase ListViewName { get; } = new FormularPropertyBase("ListViewName");

        public FormularPropertyBase ColumnName { get; } = new FormularPropertyBase("ColumnName");

        public ObservableCollection<EditDataViewModel> Items { get; } = new ObservableCollection<EditDataViewModel>();

        public EditDataViewModel SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem != value)
                {
                    _selectedItem = value;
                    OnPropertyChanged(nameof(SelectedItem));
                }
            }
        }

        /// <summary>
        /// 在选中项之后加入一个新的值类型子项并选中它
        /// </summary>
        public void AddItem()
        {
            var item = new EditDataViewModel(null, Context, Scope);
            // With no selection IndexOf gives -1, so the new item goes first: in A, B with B
            // selected it lands after B, and with nothing selected it lands before A.
            Items.Insert(Items.IndexOf(SelectedItem) + 1, item);
            SelectedItem = item;
        }

        public void RemoveSelectedItem()
        {
            var index = Items.IndexOf(SelectedItem);
            if (index < 0)
            {
                return;
            }
            Items.RemoveAt(index);
            // The selection stays at the same position or falls back to the new last item;
            // removing the only item leaves none selected.
            SelectedItem = Items.Count == 0 ? null : Items[Math.Min(index, Items.Count - 1)];
        }

        /// <summary>
        /// 用编辑窗口的结果替换子项
        /// </summary>
        public void ReplaceItem(EditDataViewModel item, EditDataViewModel edited)
        {
            // item must still be in Items, since an index of -1 throws; the edited view model
            // takes its place rather than having its values copied in.
            Items[Items.IndexOf(item)] = edited;
            SelectedItem = edited;
        }

        private void LoadItems(IEnumerable<DataItem> items)
        {
            // A null child list loads no children.
            foreach (var item in items ?? Enumerable.Empty<DataItem>())
            {
                Items.Add(new EditDataViewModel(item, Context, Scope));
            }
        }

        /// <summary>
        /// 枚举值和它的显示名称（Description 中是资源的键）
        /// </summary>
        private static IEnumerable<KeyValuePair<T, string>> Options<T>(IEnumerable<T> values) where T : Enum
        {
            // Each enum value's field must carry a Description whose text is a resource key; First
            // throws when the attribute is missing, and an unknown key gives a null name. Every
            // call builds new pairs, so each read of the option properties gives a new list.
            return values.Select(v => new KeyValuePair<T, string>(v, Resources.ResourceManager.GetString(
                typeof(T).GetField(v.ToString()).GetCustomAttributes(typeof(DescriptionAttribute), false).OfType<DescriptionAttribute>().First().Description))).ToList();
        }
    }
}
