/*
 * Contract for an editor that holds a Command and validates it.
 */
namespace GrapeCity.Forguncy.Commands
{
    public interface ICommandEditor
    {
        Command Command { get; set; }
        bool Validate();
    }
}
