/*
 * Code-behind of the data item editor: it builds its EditDataViewModel from a DataItem and
 * forwards add and remove clicks to it. Editing a child opens a modal EditDataWindow around a new
 * nested editor built from the child's Model. Only on OK does that editor's view model replace the
 * child.
 */
using GrapeCity.Forguncy.Commands;
using System.Windows;
using System.Windows.Controls;

namespace PostDataToWebApi.Controls
{
    /// <summary>
    /// 请求数据的编辑器；对象或数组子项在 EditDataWindow 中用嵌套的 EditDataView 编辑
    /// </summary>
    public partial class EditDataView : UserControl
    {
        public EditDataView(DataItem dataItem, IBuilderCommandContext context, CommandScope scope)
        {
            InitializeComponent();
            DataContext = new EditDataViewModel(dataItem, context, scope);
        }

        public EditDataViewModel ViewModel
        {
            get { return DataContext as EditDataViewModel; }
        }

        private void AddItem_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddItem();
        }

        private void RemoveItem_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.RemoveSelectedItem();
        }

        private void EditItem_Click(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the row, that is, the child view model.
            var item = (sender as FrameworkElement).DataContext as EditDataViewModel;
            var view = new EditDataView(item.Model, ViewModel.Context, ViewModel.Scope);
            var window = new EditDataWindow();
            window.ViewModel.EditDataView = view;
            if (window.ShowDialog() == true)
            {
                ViewModel.ReplaceItem(item, view.ViewModel);
            }
        }
    }
}
