/*
 * Compares one library object with the public library catalog to decide whether it is listed,
 * whether an identical version is already published, and which published version it follows. The
 * lookup runs once, in the constructor, and fills the properties that the computed flags read. The
 * catalog is indexed by tag name, then library name, then version and schema version. When no
 * identical version exists, the predecessor comes from the library's revision history, or
 * otherwise from the highest published version for the same schema version.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Catalogue;
using System.Linq;

namespace Aml.Editor.ViewModels.Publication
{
    public class PublishedLibraryViewModel : ViewModelBase
	{
        private CAEXObject _library;

        public PublishedLibraryViewModel(CAEXObject library)
        {
            _library = library;
            FindRelatedVersion();
        }

        public bool IsListed { get; internal set; }

        public PublicLibraryCatalog.LibraryVersion IdenticalVersion { get; internal set; } = null;

        public bool CheckReplacement
        {
            get
            {
                // Replacement needs checking only when an identical version is already listed.
                return IsListed && IdenticalVersion != null;
            }
        }

        public CAEXObject OldLibraryVersion { get; private set; }

        public PublicLibraryCatalog.LibraryVersion PublishedOldVersion { get; private set; }

        public bool RelatedVersionFound
        {
            get
            {
                return PublishedOldVersion != null;
            }
        }

        public bool IsNewVersionDefined
        {
            get
            {
                // No version means no new version; a version whose SemanticVersion() is null also
                // yields false.
                if (string.IsNullOrEmpty(_library.Version))
                {
                    return false;
                }

                var libraryVersion = _library.SemanticVersion();
                if (libraryVersion != null && libraryVersion > PublishedOldVersion.SemanticVersion)
                {
                    return true;
                }

                return false;
            }
        }

        internal void FindRelatedVersion()
        {
            var libraryCatalog = AMLLibraryServerConfiguration.LibraryCatalog;
            if (libraryCatalog == null)
            {
                IsListed = false;
                return;
            }

            // A missing tag name entry returns early and leaves IsListed unchanged.
            var libraryType = libraryCatalog[_library.TagName];
            if (libraryType == null)
            {
                return;
            }

            var library = libraryType[_library.Name];
            if (library == null)
            {
                IsListed = false;
                return;
            }

            IsListed = true;
            // An exact match on both version and schema version string ends the search.
            var libraryVersion = library[_library.Version, _library.CAEXDocument.SchemaVersionString];
            if (libraryVersion != null)
            {
                IdenticalVersion = libraryVersion;
                return;
            }

            // Takes the first revision entry that has an old version object.
            OldLibraryVersion = _library.Revision.Select(r => r.OldVersionObject).FirstOrDefault(l => l != null);
            if (OldLibraryVersion == null)
            {
                // Without a revision history, the highest published version for this schema
                // version is taken as the predecessor.
                PublicLibraryCatalog.LibraryVersion latestVersion = library.HighestVersion(_library.CAEXDocument.SchemaVersionString);
                PublishedOldVersion = latestVersion;
            }
            else
            {
                // Otherwise the predecessor's own version and schema version select the catalog
                // entry, which may be null if it was never published.
                PublishedOldVersion = library[OldLibraryVersion.Version, OldLibraryVersion.CAEXDocument.SchemaVersionString];
            }
        }
    }
}
