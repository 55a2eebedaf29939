/*
 * Code-behind for the request-header list editor. It creates its own HttpRequestHeaderViewModel as
 * DataContext and edits that model's Items around the current selection. Adding inserts a blank
 * header right after the selected row, and removing drops the selected row and then selects a
 * neighbour. When keyboard focus enters a row, that row becomes selected, so the buttons act on
 * the row being typed in.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace PostDataToWebApi.Controls
{
    /// <summary>
    /// HttpRequestHeaderView.xaml 的交互逻辑
    /// </summary>
    public partial class HttpRequestHeaderView : UserControl
    {
        public HttpRequestHeaderView()
        {
            InitializeComponent();
            DataContext = new HttpRequestHeaderViewModel();
        }

        public HttpRequestHeaderViewModel ViewModel
        {
            get { return DataContext as HttpRequestHeaderViewModel; }
        }

        private void AddObjectItem_Click(object sender, RoutedEventArgs e)
        {
            // When the list is empty, SelectedItem is null and IndexOf gives -1, so the new row
            // goes in at position 0. Otherwise it goes just after the selection, or after the
            // first row when no row was picked explicitly.
            int index = ViewModel.Items.IndexOf(ViewModel.SelectedItem);
            ViewModel.Items.Insert(index + 1, new RequestHeaderDataItems());
            ViewModel.SelectedItem = ViewModel.Items[index + 1];
        }

        private void RemoveObjectItem_Click(object sender, RoutedEventArgs e)
        {
            int index = ViewModel.Items.IndexOf(ViewModel.SelectedItem);
            if (index < 0)
            {
                return;
            }
            ViewModel.Items.Remove(ViewModel.SelectedItem);
            // Clamps the index after removing the last row. For example, removing index 2 of 3
            // rows selects index 1, and emptying the list leaves -1 and returns without selecting
            // anything.
            if (index > ViewModel.Items.Count - 1)
            {
                index = ViewModel.Items.Count - 1;
            }
            if (index < 0)
            {
                return;
            }
            ViewModel.SelectedItem = ViewModel.Items[index];
        }

        void ListView_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var item = GetListViewItem(e.OriginalSource as Visual);
            if (item != null)
            {
                item.IsSelected = true;
            }
        }


        /// <summary>
        /// 获得显示的item
        /// </summary>
        private ListViewItem GetListViewItem(DependencyObject control)
        {
            // Climbs parent by parent from the focused element until it meets a ListViewItem, and
            // returns null once the top of the tree is passed.
            while (control != null && !(control is ListViewItem))
            {
                control = GetParent(control);
            }
            return control as ListViewItem;
        }
        /// <summary>
        /// 获得父级
        /// </summary>
        private DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;

            if (element is Visual)
            {
                parent = VisualTreeHelper.GetParent(element);
            }
            // The logical parent is used when the element is not a Visual or has no visual parent,
            // so the climb can continue through elements outside the visual tree.
            if (parent == null)
            {
                parent = LogicalTreeHelper.GetParent(element);
            }
            return parent;
        }

    }
}
