using System.Collections.Generic;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Steps through the objects that refer to (or are referred to by) one object, e.g. the
    /// elements derived from a class or the mirrors of a master. The current reference is selected
    /// in its tree; the dialog opens on the first one.
    /// </summary>
    public class ReferenceNavigationViewModel : DialogViewModel
    {
        private readonly List<CAEXBasicObject> _references;
        private int _index;
        private RelayCommand<object> _nextCommand;
        private RelayCommand<object> _previousCommand;

        public ReferenceNavigationViewModel(CAEXBasicObject source, List<CAEXBasicObject> references)
        {
            _references = references;
            Title = "References of " + ((source as CAEXObject)?.Name ?? source.TagName);
            HasCloseButton = true;
            SelectReference(0);
        }

        public ICommand NextCommand => _nextCommand ??= new RelayCommand<object>(
            p => SelectReference(_index + 1), p => _index < _references.Count - 1);

        public ICommand PreviousCommand => _previousCommand ??= new RelayCommand<object>(
            p => SelectReference(_index - 1), p => _index > 0);

        private void SelectReference(int index)
        {
            if (index < 0 || index >= _references.Count)
                return;
            _index = index;
            MainViewModel.Instance.Select(_references[index], true);
            _nextCommand?.RaiseCanExecuteChanged();
            _previousCommand?.RaiseCanExecuteChanged();
        }
    }
}
