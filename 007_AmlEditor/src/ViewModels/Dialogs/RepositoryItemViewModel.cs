/*
 * Row for one class from a class repository. It carries the identifying fields and a flag showing
 * whether the class's download link is already an external reference of the open document.
 */
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;

namespace Aml.Editor.ViewModels.Dialogs
{


    public class RepositoryItemViewModel : ViewModelBase
    {
        bool _isUsed;
        string _link;

        public RepositoryItemViewModel(string ClassName, string CaexPath, string LibraryName, string LibraryVersion, string AMLEdition, string ID)
        {
            this.ClassName = ClassName;
            this.CaexPath = CaexPath;
            this.LibraryName = LibraryName;
            this.LibraryVersion = LibraryVersion;
            this.AMLEdition = AMLEdition;
            this.ID = ID;
        }

        public string ClassName { get; }
        public string CaexPath { get; }
        public string LibraryName { get; }
        public string LibraryVersion { get; }
        public string AMLEdition { get; }
        public string ID { get; }

        /// <summary>
        /// Copies the item's fields through the string constructor and keeps the item itself; the
        /// string constructor alone leaves Item null.
        /// </summary>
        public RepositoryItemViewModel(ClassRepositoryItem item) : this(item.ClassName, item.CaexPath, item.LibraryName, item.LibraryVersion, item.AMLEdition, item.ID)
        {
            Item = item;
        }

        public bool IsUsed
        {
            get => _isUsed;
            set => Set(ref _isUsed, value);
        }

        public string DownloadLink
        {
            get => _link;
            set
            {
                Set(ref _link, value);
                // IsUsed is recomputed on every set against the current document's external
                // references, so an open document is required when a link is assigned.
                IsUsed = MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.Any(e => e.PathAreEqual(value));
            }
        }

        public ClassRepositoryItem Item { get; }
    }
}
