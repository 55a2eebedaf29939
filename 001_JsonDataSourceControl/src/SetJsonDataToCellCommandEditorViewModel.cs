/*
 * Shares the editing state of the JSON data-source commands. That state is a source cell, sample
 * JSON with its property paths, a chosen JSON path, and a rows editor pairing property names with
 * target values. Subclasses supply the rows-to-command mapping through CreateCommand and
 * InitByCommand, which the Command property calls when building or loading. Every property
 * notification and every row change sets ShouldConfirm, which gates the question about names
 * missing from the sample JSON.
 */
using System.Linq;
using System.Collections.Generic;
using JsonDataSource.Properties;

namespace JsonDataSource.Control
{
    public abstract class JsonDataSourceCommandViewModel : ViewModelBase
    {
        private CellViewModel _sourceCell;
        private string _sampleJson;
        private System.Collections.ObjectModel.ObservableCollection<string> _jsonFullProperties;
        private string _jsonPath;
        private System.Collections.ObjectModel.ObservableCollection<string> _jsonPathCollection;
        public NameAndValuePairsEditorViewModel ListviewViewModel {get;} = new NameAndValuePairsEditorViewModel();

        public JsonDataSourceCommandViewModel()
        {
            // Any row add, removal, move or edit marks the state as needing confirmation.
            ListviewViewModel.ItemsChanged += (sender, e) => ShouldConfirm = true;
        }

        public JsonDataSourceCommandBase Command
        {
            get 
            {
                // Each read builds a fresh command: the subclass creates it with its rows, and the
                // shared fields are filled in here.
                var command = CreateCommand();
                command.SourceCell = SourceCell?.Value;
                command.JsonPath = JsonPath;
                command.SampleJson = SampleJson;
                return command;
            }

            set
            {
                // The source cell is wrapped in a new CellViewModel even when its value is null,
                // so SourceCell itself is not null after loading.
                SourceCell = new CellViewModel(value.SourceCell);
                JsonPath = value.JsonPath;

                var sampleJson = value.SampleJson;
                // With no sample JSON, SampleJson and JsonFullProperties keep whatever values they
                // held before.
                if (!string.IsNullOrEmpty(sampleJson))
                {
                    System.Collections.ObjectModel.ObservableCollection<string> p;
                    try
                    {
                        var names = JsonParseHelper.GetPropertyNames(sampleJson);
                        p = names == null ? null : new System.Collections.ObjectModel.ObservableCollection<string>(names);
                    }
                    catch
                    {
                        // Any parse failure drops both the sample JSON and its property list.
                        p = null;
                        sampleJson = null;
                    }

                    SampleJson = sampleJson;
                    JsonFullProperties = p;
                }

                InitByCommand(value);
                // Notifications raised while loading may have set ShouldConfirm, and this
                // assignment replaces them. A command that already has a source cell loads with no
                // pending confirmation; one without a source cell starts with the flag set.
                ShouldConfirm = value.SourceCell == null;
            }
        }

        protected override void OnPropertyChanged(string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);
            // Every notified property change, including JsonPathCollection, marks the state as
            // changed. ShouldConfirm itself raises no notification.
            ShouldConfirm = true;
        }

        public bool ShouldConfirm { get; set; } = false;
        public CellViewModel SourceCell
        {
            get => _sourceCell;
            set
            {
                if (value != _sourceCell)
                {
                    _sourceCell = value;
                    OnPropertyChanged();
                }
            }
        }
        
        public string SampleJson
        {
            get => _sampleJson;
            set
            {
                if (value != _sampleJson)
                {
                    _sampleJson = value;
                    OnPropertyChanged();
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> JsonFullProperties
        {
            get => _jsonFullProperties;
            set
            {
                if (value != _jsonFullProperties)
                {
                    _jsonFullProperties = value;
                    UpdateJsonProperties();
                    UpdateJsonPathCollection();
                    OnPropertyChanged();
                }
            }
        }

        public string JsonPath
        {
            get => _jsonPath;
            set
            {
                if (value != _jsonPath)
                {
                    _jsonPath = value;
                    UpdateJsonProperties();
                    OnPropertyChanged();
                }
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<string> JsonPathCollection
        {
            get => _jsonPathCollection;
            set
            {
                if (value != _jsonPathCollection)
                {
                    _jsonPathCollection = value;
                    OnPropertyChanged();
                }
            }
        }

        private void UpdateJsonPathCollection()
        {
            if (JsonFullProperties == null || JsonFullProperties.Count == 0)
            {
                JsonPathCollection = null;
                return;
            }

            // Gathers the distinct, non-empty parent names of all property paths, as returned by
            // JsonParseHelper.GetParentName, as the choices for JsonPath.
            var c = JsonFullProperties.Select(p => JsonParseHelper.GetParentName(p)).Where(p => !string.IsNullOrEmpty(p)).Distinct();
            JsonPathCollection = new System.Collections.ObjectModel.ObservableCollection<string>(c);
        }

        private void UpdateJsonProperties()
        {
            // Only a path that is itself a known property narrows the list. For example,
            // properties data, data.id, data.name and total with JsonPath data give id and name.
            // Any other path gives the full list, which may be null.
            if (!string.IsNullOrEmpty(JsonPath) && (JsonFullProperties?.Contains(JsonPath) ?? false))
            {
                var c = JsonFullProperties.Where(p => p.StartsWith(JsonPath + ".")).Select(p => p.Substring(JsonPath.Length + 1));
                ListviewViewModel.JsonProperties = new System.Collections.ObjectModel.ObservableCollection<string>(c);
                return;
            }

            ListviewViewModel.JsonProperties = JsonFullProperties;
        }

        protected abstract JsonDataSourceCommandBase CreateCommand();
        protected abstract void InitByCommand(JsonDataSourceCommandBase command);
        
        public virtual string Validate()
        {
            if (SourceCell?.Value == null)
            {
                return Resources.Error_SourceCell_Empty;
            }

            var error = ListviewViewModel.Validate();
            if (!string.IsNullOrEmpty(error))
            {
                return error;
            }
            
            return null;
        }

        public string CheckToBeConfirmedMessage()
        {
            // Returns null when nothing has changed since loading or since the user last
            // confirmed, so unchanged commands close without the question.
            if (!ShouldConfirm)
            {
                return null;
            }

            var list = new List<string>();

            // Nothing can be called missing when no sample JSON properties are known.
            if (JsonFullProperties != null && JsonFullProperties.Count > 0)
            {
                if (!string.IsNullOrEmpty(JsonPath) && !JsonFullProperties.Contains(JsonPath))
                {
                    list.Add(JsonPath);
                }

                // Row names are checked against the path-filtered list. With JsonPath data, a row
                // named id passes while a row named data.id is reported.
                var names = ListviewViewModel.GetNonexistentPropertyNames();
                if (names != null)
                {
                    list.AddRange(names);
                }
            }
            
            if (list.Count == 0)
            {
                return null;
            }

            return Resources.Error_NonexistentPropertyName + System.Environment.NewLine +
                string.Join(System.Environment.NewLine, list);
        }
    }

    public class SetJsonDataToCellCommandEditorViewModel : JsonDataSourceCommandViewModel
    {
        public SetJsonDataToCellCommandEditorViewModel() : base()
        {
            // These titles are also the names substituted into the rows editor's error messages.
            ListviewViewModel.Title = Resources.SetJsonDataToCellCommand_TargetCells;
            ListviewViewModel.NameColumnTitle = Resources.SetJsonDataToCellCommand_Property;
            ListviewViewModel.ValueColumnTitle = Resources.SetJsonDataToCellCommand_Cell;
        }

        protected override JsonDataSourceCommandBase CreateCommand()
        {
            return new SetJsonDataToCellCommand
            {
                CellInfos = ListviewViewModel.ValidPairs.Select(i => new CellInfo
                {
                    PropertyName = i.Name,
                    Cell = i.Value?.Value
                }).ToList()
            };
        }

        protected override void InitByCommand(JsonDataSourceCommandBase command)
        {
            var c = command as SetJsonDataToCellCommand;
            // A null CellInfos list leaves only the single blank row.
            ListviewViewModel.ValidPairs = c.CellInfos?.Select(p => new NameValuePairViewModel(p.PropertyName, p.Cell));
        }
    }
}
