/*
 * View model that holds a settable Control reference, EditDataView, for the edit dialog.
 */
using System.Windows.Controls;

namespace PostDataToWebApi.Controls
{
    public class EditDataWindowViewModel : ViewModelBase
    {
        public Control EditDataView { get; set; }
    }
}
