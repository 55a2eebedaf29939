/*
 * Holds one named callback slot: a Header label plus a Callback value that raises a change
 * notification only when a different value is assigned.
 */
namespace PostDataToWebApi.Controls
{
    public class CallbackViewModel : ViewModelBase
    {
        public string Header { get; set; }

        private string _callback;

        public string Callback
        {
            get
            {
                return _callback;
            }
            set
            {
                if (_callback != value)
                {
                    _callback = value;
                    OnPropertyChanged("Callback");
                }
            }
        }
    }
}
