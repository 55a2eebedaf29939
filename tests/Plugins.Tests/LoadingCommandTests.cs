/*
 * Checks that the two loading commands get their display names and two StartLoadingCommand
 * property labels as English texts, read through ToString and the TypeDescriptor display names.
 */
using System.ComponentModel;
using LoadingCommand;
using Xunit;

namespace Plugins.Tests
{
    public class LoadingCommandTests
    {
        [Fact]
        public void NamesAndPropertyLabelsComeFromTheResources()
        {
            Assert.Equal("Start loading", new StartLoadingCommand().ToString());
            Assert.Equal("End loading", new EndLoadingCommand().ToString());

            var properties = TypeDescriptor.GetProperties(typeof(StartLoadingCommand));
            Assert.Equal("Loading text", properties[nameof(StartLoadingCommand.LoadingText)].DisplayName);
            Assert.Equal("Loading text color", properties[nameof(StartLoadingCommand.LoadingTextColor)].DisplayName);
        }
    }
}
