/*
 * Designer editor for PostDataCommand. It builds a PostDataEditorViewModel from the builder
 * context and the command, binds it to the Root element, and passes Command, CommandScope and
 * Validate through to it.
 */
using GrapeCity.Forguncy.Commands;

namespace PostDataToWebApi.Controls
{
    public partial class PostDataEditor : ICommandEditor, ICommandScopeCommandEditor
    {
        public PostDataEditorViewModel ViewModel
        {
            get { return Root.DataContext as PostDataEditorViewModel; }
            set { Root.DataContext = value; }
        }

        public Command Command
        {
            get { return ViewModel.Model; }
            // A command of any other type becomes null here, and the view model's Model setter
            // ignores a null value.
            set { ViewModel.Model = value as PostDataCommand; }
        }

        public CommandScope CommandScope
        {
            get { return ViewModel.Scope; }
            set { ViewModel.Scope = value; }
        }

        public PostDataEditor(IBuilderCommandContext context, PostDataCommand command)
        {
            InitializeComponent();
            ViewModel = new PostDataEditorViewModel(context, command);
        }

        public bool Validate()
        {
            return ViewModel.Validate();
        }
    }
}
