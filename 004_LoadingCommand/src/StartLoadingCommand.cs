/*
 * A designer command holding a loading text and its colour as settings, with localized names for
 * the command and both properties.
 */
using GrapeCity.Forguncy.Commands;
using GrapeCity.Forguncy.Plugin;using System.ComponentModel;
namespace LoadingCommand
{
	[Icon("pack://application:,,,/LoadingCommand;component/Resources/Start_Loading_Icon.png")]
	[OrderWeight(2100)]
	public class StartLoadingCommand : Command
	{
		/// <summary>
		/// nameof gives the resource key as a string, and ResourcesDisplayName turns that key into
		/// the shown label.
		/// </summary>
		[SearchableProperty]
		[ResourcesDisplayName(nameof(LoadingCommand.Properties.Resources.StartLoadingCommand_LoadingText))]
		[FormulaProperty(false)]
		[DefaultValue(null)]
		public object LoadingText { get; set; }

		/// <summary>
		/// The default colour is a plain string value.
		/// </summary>
		[ColorProperty]
		[ResourcesDisplayName(nameof(LoadingCommand.Properties.Resources.StartLoadingCommand_LoadingTextColor))]
		public object LoadingTextColor { get; set; } = "Background 1 0";

		public override string ToString()
		{
			return LoadingCommand.Properties.Resources.StartLoadingCommand_DisplayName;
		}
    }
}
