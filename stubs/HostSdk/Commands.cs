// Stand-in for the host platform's command SDK: the command base class,
// command scopes, results, the server-side execution context and the designer-side contracts the parts use.
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading.Tasks;
using GrapeCity.Forguncy.ServerApi;
using Microsoft.AspNetCore.Http;

namespace GrapeCity.Forguncy.Commands
{
    public abstract class Command
    {
        public virtual CommandScope GetCommandScope()
        {
            return CommandScope.Form;
        }

        public virtual bool GetDesignerPropertyVisible(string propertyName, CommandScope commandScope)
        {
            return true;
        }
    }

    [Flags]
    public enum CommandScope
    {
        Form = 1,
        Lifecycle = 2,
        Task = 4,
        Workflow = 8,
        Button = 16,
        CustomCommand = 32,
        BindingEvent = 64,
        Server = 128,
        ExecutableInServer = 256,
    }

    public class ExecuteResult
    {
        public int ErrCode { get; set; }

        public string Message { get; set; }

        public bool AllowWriteResultToResponse { get; set; } = true;
    }

    public interface ICommandExecutableInServerSide
    {
        ExecuteResult Execute(IServerCommandExecuteContext dataContext);
    }

    public interface ICommandExecutableInServerSideAsync
    {
        Task<ExecuteResult> ExecuteAsync(IServerCommandExecuteContext dataContext);
    }

    /// <summary>
    /// What a server command sees of the request it runs in; the host hands in the implementation.
    /// </summary>
    public interface IServerCommandExecuteContext
    {
        object EvaluateFormula(object formula);

        IDictionary<string, object> Parameters { get; }

        string AppBaseUrl { get; }

        HttpContext Context { get; }

        ICacheService CacheService { get; }

        IUserInfos UserInfos { get; }

        string CurrentServerCommandName { get; }

        IServiceProvider ServiceProvider { get; }

        ServerCommandLog Log { get; }
    }

    /// <summary>
    /// The server command's log: formatted lines collected for the host to write out.
    /// </summary>
    public class ServerCommandLog
    {
        private readonly StringBuilder _text = new StringBuilder();

        public ServerCommandLog AppendLine(string format, params object[] args)
        {
            _text.AppendLine(args == null || args.Length == 0 ? format : string.Format(format, args));
            return this;
        }

        public override string ToString()
        {
            return _text.ToString();
        }
    }

    public interface IServerCommandParamGenerator
    {
        IEnumerable<GenerateParam> GetGenerateParams();
    }

    public abstract class GenerateParam
    {
        public string ParamName { get; set; }
    }

    public class GenerateNormalParam : GenerateParam
    {
    }

    public class GenerateListParam : GenerateParam
    {
    }

    public class ForguncyErrorInfo
    {
        public ForguncyErrorType ErrorType { get; set; }

        public string Message { get; set; }
    }

    public enum ForguncyErrorType
    {
        Error,
    }

    public class EditorSetting
    {
    }

    public interface ICommandCellInfo
    {
    }

    public interface IListViewInfo
    {
        string ListViewName { get; }
    }

    public interface IBuilderContextBase
    {
        string PageName { get; }

        IEnumerable<IListViewInfo> EnumAllListViewInfos(string pageName);
    }

    public interface ICommandEditorHasScrollBar
    {
    }
}
