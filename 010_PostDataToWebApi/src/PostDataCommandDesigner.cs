/*
 * Connects the command to the designer. It supplies the PostDataEditor editing UI, reports a
 * blocking error when the URL is unset, and adds a search tag.
 */
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;
using PostDataToWebApi.Controls;
using System.Collections.Generic;

namespace PostDataToWebApi
{
    class PostDataCommandDesigner : CommandDesigner<PostDataCommand>, ICommandChecker
    {

        public override ICommandEditor GetCommandEditor(IBuilderCommandContext context)
        {
            return new PostDataEditor(context, Command);
        }
        public IEnumerable<ForguncyErrorInfo> CheckCommandErrors(IBuilderCommandContext context)
        {
            // A null URL and one whose text is empty both give the single error. A formula counts
            // as set as long as its text is non-empty.
            if (Command.WebUrl == null || string.IsNullOrEmpty(Command.WebUrl.ToString()))
            {
                yield return new ForguncyErrorInfo
                {
                    ErrorType = ForguncyErrorType.Error,
                    Message = Resources.WebUrlCantEmpty,
                };
            }
        }

        public override IEnumerable<string> GetSearchTags()
        {
            yield return "httprequest";
        }
    }
}
