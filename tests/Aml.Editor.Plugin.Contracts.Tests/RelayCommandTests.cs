/*
 * Checks RelayCommand<object>. Execute passes its parameter to the action, and CanExecute returns
 * the predicate's answer for that parameter. Without a predicate, CanExecute is true even for
 * null.
 */
using Aml.Editor.Plugin.Contracts;

namespace Aml.Editor.Plugin.Contracts.Tests
{
    // CanExecuteChanged joins WPF's CommandManager, which does not run here; RaiseCanExecuteChanged
    // is followed through the code instead.
    public class RelayCommandTests
    {
        [Fact]
        public void ExecuteRunsTheActionWithTheParameterAndCanExecuteAsksThePredicate()
        {
            var executed = new List<object>();
            var command = new RelayCommand<object>(executed.Add, parameter => parameter is string);

            command.Execute("file.aml");

            Assert.Equal(new object[] { "file.aml" }, executed);
            Assert.True(command.CanExecute("file.aml"));
            // An int fails the is-string test, so the command reports that it cannot run.
            Assert.False(command.CanExecute(42));
        }

        [Fact]
        public void WithoutAPredicateTheCommandCanAlwaysExecute()
        {
            var command = new RelayCommand<object>(_ => { });

            Assert.True(command.CanExecute(null));
        }
    }
}
