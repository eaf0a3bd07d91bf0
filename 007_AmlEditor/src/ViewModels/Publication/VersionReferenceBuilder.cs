/*
 * Orders version strings and links a newly published document to its older published versions.
 * VersionComparer compares strings as semantic versions. VersionReferenceBuilder takes the main
 * document first and the rest as older versions. BuildVersionReferences records revision links
 * between matching objects, adds a forward reference from each older document to the main one and
 * strips forward references from the main document.
 */
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Aml.Editor.ViewModels.Publication
{
    class VersionComparer : IComparer<string>
    {
        /// <summary>
        /// Identical strings compare as equal, as does any pair where either side fails strict
        /// parsing. Otherwise semantic ordering applies, so "1.2.0" sorts before "1.10.0", where
        /// ordinal string comparison would put it after.
        /// </summary>
        public int Compare(string x, string y)
        {
            if(x == y)
            {
                return 0;
            }
            if (!SemanticVersion.TryParseStrict(x, out SemanticVersion semVerX))
            {
                return 0;
            };

            if (!SemanticVersion.TryParseStrict(y, out SemanticVersion semVerY))
            {
                return 0;
            };
            return semVerX.CompareTo(semVerY);
        }
    }

    partial class VersionReferenceBuilder
    {
        private PublishedDocumentViewModel _mainDocument;
        private IEnumerable<PublishedDocumentViewModel> _versionedDocuments;
        private string _mainAlias;

        /// <summary>
        /// The list must be non-empty and start with the main document. The remaining documents are
        /// taken lazily and filtered on IsMainDocument each time they are enumerated.
        /// </summary>
        public VersionReferenceBuilder(List<PublishedDocumentViewModel> publishedDocuments)
        {
            _mainDocument = publishedDocuments.First();
            _versionedDocuments = publishedDocuments.Where(d => !d.IsMainDocument);
            AMLFileMetaModel mainPath = new AMLFileMetaModel(_mainDocument.FilePath);
            _mainAlias = mainPath.AliasNameFromParts;
        }

        /// <summary>
        /// Extended versions only get their reference path set to the published URI. For the
        /// others, CreateVersionRelations runs first; it returns true in every path, so the forward
        /// reference and the removal of the main document's forward references always follow.
        /// </summary>
        internal void BuildVersionReferences()
        {
            Report = new StringBuilder();
            foreach (PublishedDocumentViewModel oldVersionDocument in _versionedDocuments)
            {
                if (oldVersionDocument.IsExtendedVersion)
                {
                    oldVersionDocument.ExternalReference.Path = oldVersionDocument.PublishedUri;
                }
                else
                {

                    if (CreateVersionRelations(oldVersionDocument))
                    {
                        //Some versions are successfully connected with forward and reverse reference.
                        CreateDocumentForwardReference(oldVersionDocument);
                        DeleteDocumentForwardReference(_mainDocument);
                        oldVersionDocument.Message = "Version references have been updated";
                    }
                }
            }
        }

        /// <summary>
        /// Materialises the list before removing, so removal does not change the sequence being
        /// enumerated. IsBranch is set once at least one forward reference existed.
        /// </summary>
        private void DeleteDocumentForwardReference(PublishedDocumentViewModel mainDocument)
        {
            List<ExternalReferenceType> forwardRefs = mainDocument
                .CAEXDocument
                .CAEXFile
                .ExternalReference
                .Where(e => e.IsNewVersionReference)
                .ToList()
                .ToList();
            foreach (ExternalReferenceType forwardRef in forwardRefs)
            {
                forwardRef.Remove();

                mainDocument.IsBranch = true;
            }
        }

        /// <summary>
        /// Appends to the older document a reference that carries the main document's alias and
        /// points to its published URI, marked as a version reference with Version "NewVersion".
        /// The older document's ExternalReference gets its published URI as path and an alias
        /// derived from that URI.
        /// </summary>
        private void CreateDocumentForwardReference(PublishedDocumentViewModel oldVersionDocument)
        {
            ExternalReferenceType forwardReference = oldVersionDocument
                .CAEXDocument
                .CAEXFile
                .ExternalReference
                .Append(
                    ("Alias", _mainAlias),
                    ("Path", _mainDocument.PublishedUri));
            oldVersionDocument.ExternalReference.Path = oldVersionDocument.PublishedUri;
            oldVersionDocument.ExternalReference.Alias = new AMLFileMetaModel(oldVersionDocument.PublishedUri).AliasNameFromParts;
            forwardReference.MakeVersionReference();
            forwardReference.Version = "NewVersion";
        }
        internal StringBuilder Report { get; private set; }
    }
}
