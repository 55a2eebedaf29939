/*
 * Modal dialog that shows an edit view through its view model and reports the outcome through
 * DialogResult. The constructor sets the currently active window as its owner and places the
 * dialog 30 pixels right of and below that owner. It also keeps the dialog out of the taskbar.
 * Escape and Cancel both set DialogResult to false, while OK sets it to true.
 */
using Newtonsoft.Json;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PostDataToWebApi.Controls
{
    /// <summary>
    /// Interaction logic for EditDataWindow.xaml
    /// </summary>
    public partial class EditDataWindow
    {
        public EditDataWindowViewModel ViewModel
        {
            get { return DataContext as EditDataWindowViewModel; }
            set { DataContext = value; }
        }

        public EditDataWindow()
        {
            InitializeComponent();
            ViewModel = new EditDataWindowViewModel();
            Owner = Application.Current.Windows.OfType<Window>().SingleOrDefault(w => w.IsActive);
            Left = Owner.Left + 30;
            Top = Owner.Top + 30;
            ShowInTaskbar = false;
            KeyDown += EditDataWindow_KeyDown;
        }

        private void EditDataWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                DialogResult = false;
                if (IsVisible)
                {
                    Close();
                }
                e.Handled = true;
            }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            (sender as Button).Focus();
            // Focusing the clicked button first takes focus away from any field still being
            // edited. That lets the field's binding update before DialogResult ends the dialog.
            DialogResult = true;
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            if (IsVisible)
            {
                Close();
            }
        }
    }
}
