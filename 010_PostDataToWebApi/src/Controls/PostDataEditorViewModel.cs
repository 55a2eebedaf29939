/*
 * Editor state for a PostDataCommand: URL, body data, HTTP method, header list, success and error
 * callbacks, and NewParameter. Assigning Model spreads a command across these pieces and creates
 * fresh body and header views. Reading Model builds a new command from the current pieces each
 * time. Scope decides whether the server-side or the non-server-side parts are visible. Validate
 * checks body field names first and then the header rows.
 */
using GrapeCity.Forguncy.Commands;
using ImportExportCSV.Controls;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PostDataToWebApi.Controls
{
    public class PostDataEditorViewModel : ViewModelBase
    {
        public PostDataCommand Model
        {
            // Each read returns a new PostDataCommand, so edits to the returned object do not flow
            // back. Callbacks index 0 supplies SuccessCallback and index 1 supplies ErrorCallback.
            get
            {
                return new PostDataCommand
                {
                    WebUrl = WebUrl.Value,
                    PostData = JsonDataView.ViewModel.Model,
                    SuccessCallback = Callbacks[0].Callback,
                    ErrorCallback = Callbacks[1].Callback,
                    Method = SelectedMethod,
                    NewParameter = NewParameter,
                    Header = RequestView.ViewModel.SaveAndLoad
                };
            }
            set
            {
                // A null command changes nothing, and in that case JsonDataView and RequestView
                // are not created.
                if (value != null)
                {
                    WebUrl.Value = value.WebUrl;
                    // The edit view receives Context and Scope as they are at this moment. During
                    // construction Context is already set, but _scope has not been assigned yet.
                    JsonDataView = new EditDataView(value.PostData, Context, Scope);
                    RequestView = new HttpRequestHeaderView();
                    Callbacks[0].Callback = value.SuccessCallback;
                    Callbacks[1].Callback = value.ErrorCallback;
                    SelectedMethod = value.Method;
                    SelectedCallback = Callbacks[0];
                    NewParameter = value.NewParameter;
                    // RequestView is created first because the new view makes its own empty header
                    // view model, which the saved headers are then loaded into.
                    RequestView.ViewModel.SaveAndLoad = value.Header;
                }
            }
        }


        public IBuilderCommandContext Context { get; }

        public PostDataEditorViewModel(IBuilderCommandContext context, PostDataCommand command)
        {
            // Context is stored before Model is assigned so that the body view created by the
            // Model setter receives it.
            Context = context;
            Model = command;
        }

        public EditDataView JsonDataView { get; set; }
        public HttpRequestHeaderView RequestView { get; set; }

        CommandScope _scope;
        public CommandScope Scope
        {
            get
            {
                return _scope;
            }
            set
            {
                if (_scope != value)
                {
                    _scope = value;
                    OnPropertyChanged("Scope");
                    // Both visibility properties are computed from Scope alone, so their change
                    // events are raised together with Scope's.
                    OnPropertyChanged("ServerCommandVisibility");
                    OnPropertyChanged("NonServerCommandVisibility");
                }
            }
        }

        public System.Windows.Visibility ServerCommandVisibility
        {
            get
            {
                // Visible only when DataItemHelper reports the scope as server-side;
                // NonServerCommandVisibility below returns the opposite for the same scope.
                if (DataItemHelper.CommandScopeInServerSide(Scope))
                    return System.Windows.Visibility.Visible;
                else
                    return System.Windows.Visibility.Collapsed;
            }
        }

        public System.Windows.Visibility NonServerCommandVisibility
        {
            get
            {
                if (DataItemHelper.CommandScopeInServerSide(Scope))
                    return System.Windows.Visibility.Collapsed;
                else
                    return System.Windows.Visibility.Visible;
            }
        }

        string _newParameter;
        public string NewParameter
        {
            get { return _newParameter; }
            set
            {
                if (_newParameter != value)
                {
                    _newParameter = value;
                    OnPropertyChanged("NewParameter");
                }
            }
        }

        CallbackViewModel _selectedCallback;
        public CallbackViewModel SelectedCallback
        {
            get
            {
                return _selectedCallback;
            }
            set
            {
                if (_selectedCallback != value)
                {
                    _selectedCallback = value;
                    OnPropertyChanged("SelectedCallback");
                }
            }
        }

        HttpMethod _selectedMethod;
        public HttpMethod SelectedMethod
        {
            get
            {
                return _selectedMethod;
            }
            set
            {
                if (_selectedMethod != value)
                {
                    _selectedMethod = value;
                    OnPropertyChanged("SelectedMethod");
                }
            }
        }

        /// <summary>
        /// Get-only property, so the Model setter writes into this instance's Value instead of
        /// replacing it.
        /// </summary>
        public FormularPropertyBase WebUrl { get; } = new FormularPropertyBase("WebUrl");

        /// <summary>
        /// Fixed two-entry list: index 0 is the success callback and index 1 is the exception
        /// callback. Both the Model getter and the Model setter depend on this order.
        /// </summary>
        public List<CallbackViewModel> Callbacks { get; } = new List<CallbackViewModel>() { new CallbackViewModel() { Header = Resources.SuccessCallback }, new CallbackViewModel() { Header = Resources.ExpcetionCallback } };

        /// <summary>
        /// Returns a new array on each read, listing the four methods the editor offers.
        /// </summary>
        public IEnumerable<HttpMethod> Methods { get { return new HttpMethod[] { HttpMethod.GET, HttpMethod.POST, HttpMethod.PUT, HttpMethod.DELETE }; } }

        public bool Validate()
        {
            // Checks a freshly built command, so the result reflects the current state of the body
            // view.
            DataItem dataItem = this.Model.PostData;
            // Only an object body has its field names checked; any other body type goes straight
            // to the header check.
            if (dataItem.DataItemType == DataItemType.Object)
            {
                ObjectData objectData = dataItem.Data as ObjectData;
                if (objectData != null && objectData.Data != null)
                {
                    // Duplicate names are checked before blank names. For example, fields a, b, a
                    // give 2 distinct names out of 3 and fail.
                    if (objectData.Data.Select(item => item.Name).Distinct().Count() != objectData.Data.Count())
                    {
                        MessageBox.Show(Resources.CheckError_NameDuplicated, Resources.PostDataCommand_Name);
                        return false;
                    }
                    if (objectData.Data.Any(item => string.IsNullOrWhiteSpace(item.Name)))
                    {
                        MessageBox.Show(Resources.CheckError_NameCantEmpty, Resources.PostDataCommand_Name);
                        return false;
                    }
                }
            }
            // Once the body names pass, the header list's validation decides the result.
            return RequestView.ViewModel.Validate();
        }
    }
}
