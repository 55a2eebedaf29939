/*
 * Code-behind for the name/value rows editor. Its buttons forward to the
 * NameAndValuePairsEditorViewModel found in DataContext, and keyboard focus inside a row selects
 * that row.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;
using System.Windows.Media;

namespace JsonDataSource.Control
{
    /// <summary>
    /// Interaction logic for NameAndValuePairsEditor.xaml
    /// </summary>
    public partial class NameAndValuePairsEditor : UserControl
    {
        public NameAndValuePairsEditor()
        {
            InitializeComponent();
        }

        public NameAndValuePairsEditorViewModel ViewModel => this.DataContext as NameAndValuePairsEditorViewModel;
        
        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AddNewPair(selectNewItem: true);
        }

        private void DeleteButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.DeleteSelectedPair();
        }

        private void MoveUpButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.MoveUpSelectedPair();
        }

        private void MoveDownButton_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.MoveDownSelectedPair();
        }

        /// <summary>
        /// When focus enters a control inside a row, such as a text box, that row becomes the
        /// list's selected item. This keeps focus and selection on the same row for the delete and
        /// move buttons.
        /// </summary>
        private void OnListviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            var item = GetListViewItem(e.OriginalSource as Visual);
            if (item != null)
            {
                item.IsSelected = true;
            }
        }

        private ListViewItem GetListViewItem(DependencyObject control)
        {
            // Climbs until a ListViewItem or the tree's root is reached; a null result means focus
            // was outside any row.
            while (control != null && !(control is ListViewItem))
            {
                control = GetParent(control);
            }

            return control as ListViewItem;
        }

        private DependencyObject GetParent(DependencyObject element)
        {
            DependencyObject parent = null;
            // The visual parent is tried first. The logical parent is used when the element is not
            // a Visual or has no visual parent, so non-visual content elements can still be
            // climbed.
            if (element is Visual)
            {
                parent = VisualTreeHelper.GetParent(element);
            }

            if (parent == null)
            {
                parent = LogicalTreeHelper.GetParent(element);
            }

            return parent;
        }
    }
}
