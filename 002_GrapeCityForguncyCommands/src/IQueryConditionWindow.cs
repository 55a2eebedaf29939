/*
 * Minimal dialog-window contracts; the query-condition window also exposes its condition as an
 * untyped read-only object.
 */
using System;

namespace GrapeCity.Forguncy.Commands
{
    public interface IWindow
    {
        bool? ShowDialog();

        event EventHandler Closed;

        bool? DialogResult { get; }
    }

    public interface IQueryConditionWindow : IWindow
    {
        object QueryCondition { get; }
    }
    
}
