/*
 * Plays the designer context for editor view models in tests. It reports the page Page1 and lists
 * the list views passed to the constructor, in that order. IsShareCommandMode and CommandCell give
 * fixed false and null, and every other member throws NotSupportedException, so a test that
 * reaches one of them fails at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;

namespace Plugins.Tests
{
    /// <summary>
    /// What the designer hands an editor: the current page and its list views.
    /// </summary>
    public class DesignerContext : IBuilderCommandContext
    {
        private readonly string[] _listViews;

        public DesignerContext(params string[] listViews)
        {
            _listViews = listViews;
        }

        public string PageName => "Page1";

        /// <summary>
        /// Only Page1 has list views, one ListView record per constructor name in their order; any
        /// other page name gets null, not an empty sequence.
        /// </summary>
        public IEnumerable<IListViewInfo> EnumAllListViewInfos(string pageName) =>
            pageName == PageName ? _listViews.Select(name => new ListView(name)) : null;

        public bool IsShareCommandMode => false;
        public ICommandCellInfo CommandCell => null;
        public ICommandCellInfo GetCell(string pageName, int row, int column) => throw new NotSupportedException();
        public ICommandCellInfo GetCell(IFormulaReferObject obj) => throw new NotSupportedException();
        public IQueryConditionWindow GetQueryConditionWindow(object queryCondition, string tableName, bool allowSelectTable) => throw new NotSupportedException();
        public void HideCommandDialog() => throw new NotSupportedException();
        public void ShowCommandDialog() => throw new NotSupportedException();
        public string ForguncyUploadFilesFolderPath => throw new NotSupportedException();
        public void StartServer() => throw new NotSupportedException();

        private record ListView(string ListViewName) : IListViewInfo;
    }
}
