/*
 * A designer command with no settings of its own, listed under a localized end-loading name.
 */
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;

namespace LoadingCommand
{
	[Icon("pack://application:,,,/LoadingCommand;component/Resources/End_Loading_Icon.png")]
	[OrderWeight(2101)]
	public class EndLoadingCommand : Command
	{
		/// <summary>
		/// The name is read from the resource file, so it follows the current UI culture.
		/// </summary>
		public override string ToString()
		{
			return LoadingCommand.Properties.Resources.EndLoadingCommand_DisplayName;
		}
    }
}
