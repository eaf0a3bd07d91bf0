/*
 * Checks that ViewModelBase.Set, called from a minimal subclass, reports through its bool result
 * whether the stored value changed. It also checks that Set raises PropertyChanged with the
 * calling property's name only on a change.
 */
using System.ComponentModel;
using Aml.Editor.MVVMBase;

namespace Aml.Editor.MVVMBase.Tests
{
    public class ViewModelBaseTests
    {
        private class NamedViewModel : ViewModelBase
        {
            private string _name;

            public bool LastSetChanged { get; private set; }

            public string Name
            {
                get => _name;
                // Set's result is kept so the test can see that the second, identical assignment
                // is not treated as a change.
                set => LastSetChanged = Set(ref _name, value);
            }
        }

        [Fact]
        public void SetRaisesPropertyChangedWithThePropertyNameOnlyWhenTheValueChanges()
        {
            var viewModel = new NamedViewModel();
            var raised = new List<string>();
            ((INotifyPropertyChanged)viewModel).PropertyChanged += (s, e) => raised.Add(e.PropertyName);

            viewModel.Name = "a";
            Assert.True(viewModel.LastSetChanged);
            viewModel.Name = "a";
            Assert.False(viewModel.LastSetChanged);

            Assert.Equal(new[] { "Name" }, raised);
            Assert.Equal("a", viewModel.Name);
        }
    }
}
