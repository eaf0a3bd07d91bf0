/*
 * Wraps a CAEX document for the publication view and exposes it read-only; the version-check
 * method currently has no body.
 */
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.Publication
{
    public class ConventionsViewModel : ViewModelBase
    {
        public ConventionsViewModel(CAEXDocument document)
        {
            Document = document;
        }

        public CAEXDocument Document { get; }

        public void CheckLibraryVersion()
        {

        }
    }
}
