using Aml.Editor.Plugin.Contracts;

namespace Aml.Editor.Plugin.Contracts.Tests
{
    // The editor binds a plug-in toolbar button's Command to the plug-in's PluginCommand itself.
    public class PluginCommandTests
    {
        [Fact]
        public void ButtonBoundToPluginCommandRunsItsCommand()
        {
            var executed = new List<object>();
            System.Windows.Input.ICommand button = new PluginCommand { CommandName = "Check", Command = new RelayCommand<object>(executed.Add, parameter => parameter != null) };

            button.Execute("file.aml");

            Assert.Equal(new object[] { "file.aml" }, executed);
            Assert.True(button.CanExecute("file.aml"));
            Assert.False(button.CanExecute(null));
            // A command without one does nothing and is disabled.
            Assert.False(new PluginCommand().CanExecute("file.aml"));
        }
    }
}
