/*
 * Holds a change-notifying flag telling whether a document view is external.
 */
using Aml.Editor.MVVMBase;

namespace Aml.Editor.ViewModels.TreeViewModels
{
    public class AMLDocumentViewModel : ViewModelBase
    {
        private bool _isExternal;

        public bool IsExternal { get => _isExternal; set => Set(ref _isExternal, value, nameof(IsExternal)); }
    }
}
