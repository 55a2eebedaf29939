/*
 * Supplies the design-time hooks for a Command: CommandDesigner holds the command being edited and
 * exposes virtual members whose defaults return null, do nothing, or yield an empty sequence, so a
 * subclass overrides only the hooks it needs. CommandDesigner<T> narrows the stored command to a
 * subtype. The interfaces describe what an editor can ask of its builder context (cells, a
 * query-condition window, dialog visibility, the upload folder) and how a command reports
 * configuration errors.
 */
using System.ComponentModel;
using GrapeCity.Forguncy.Plugin;
using System.Collections.Generic;
using GrapeCity.Forguncy.Commands;

namespace GrapeCity.Forguncy.Commands
{
    public class CommandDesigner
    {
        public Command Command { get; set; }

        public virtual ICommandEditor GetCommandEditor()
        {
            return null;
        }

        /// <summary>
        /// 取得命令编辑器
        /// </summary>
        /// <param name="context">编辑器所需要的环境context封装,包含<see cref="IBuilderCommandContext.CommandCell"/> 和 <see cref="IBuilderCommandContext.ServerType"/></param>
        public virtual ICommandEditor GetCommandEditor(IBuilderCommandContext context)
        {
            return null;
        }

        public virtual EditorSetting GetEditorSetting(PropertyDescriptor property, IBuilderCommandContext builderContext)
        {
            return null;
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void OnPropertyEditorChanged(string propertyName, object propertyValue, Dictionary<string, EditorSetting> properties)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual void SwitchCommand(Command preCommand)
        {
        }

        [EditorBrowsable(EditorBrowsableState.Never)]
        public virtual IEnumerable<string> GetSearchTags()
        {
            // yield break makes the default an empty sequence rather than null, so callers can
            // enumerate the result without a null check.
            yield break;
        }
    }

    /// <summary>
    /// Constrains the designer to a Command subtype T and hands its subclasses the command typed as T.
    /// </summary>
    public class CommandDesigner<T> : CommandDesigner where T : Command
    {
        /// <summary>
        /// The typed and inherited properties share one stored value; reading through T uses an
        /// as-cast, so if a command of another type was assigned through the base property, this
        /// getter returns null instead of throwing.
        /// </summary>
        public new T Command { get => base.Command as T; set => base.Command = value; }
    }

    /// <summary>
    /// 用于命令编辑器
    /// </summary>
    public interface IBuilderCommandContext : IBuilderContextBase
    {
        bool IsShareCommandMode { get; }
        /// <summary>
        /// 当前正在编辑的cell
        /// </summary>
        ICommandCellInfo CommandCell { get; }

        ICommandCellInfo GetCell(string pageName, int row, int column);

        ICommandCellInfo GetCell(IFormulaReferObject obj);

        IQueryConditionWindow GetQueryConditionWindow(object queryCondition, string tableName, bool allowSelectTable);

        void HideCommandDialog();
        void ShowCommandDialog();

        string ForguncyUploadFilesFolderPath { get; }

        void StartServer();
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public interface ICommandScopeCommandEditor
    {
        [EditorBrowsable(EditorBrowsableState.Never)]
        CommandScope CommandScope { get; set; }
    }

    /// <summary>
    /// 命令配置选项的自定义检查
    /// </summary>
    public interface ICommandChecker
    {
        /// <summary>
        /// <para>用于命令编辑器中自定义的命令的检查，检查命令是否符合配置要求。</para>
        /// </summary>
        IEnumerable<ForguncyErrorInfo> CheckCommandErrors(IBuilderCommandContext context);
    }
}
