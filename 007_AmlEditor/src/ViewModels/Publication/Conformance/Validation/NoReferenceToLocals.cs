/*
 * Reports references from the document to local files that are not published. Validate first
 * checks the paths of the document's external references, skipping new-version references. It then
 * checks the file paths of all external data references found by the lookup service, grouped so
 * each distinct path is reported once. Both passes decide through IsNotAllowedFileURI, which
 * consults the shared allow-list, container-part paths, the active server's protocol and the
 * documents queued for publishing.
 */
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Files;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Aml.Editor.ViewModels.Publication.Conformance.Validation
{
    /// <summary>
    /// Class to check already used URIs so that no local URI is referenced.
    /// </summary>
    class NoReferenceToLocals : ConformanceCheck
    {
        /// <summary>
        /// Shared by every instance; a path listed here is always accepted, matched by exact,
        /// case-sensitive string comparison.
        /// </summary>
        internal static HashSet<string> AllowedLocalUris = [];

        /// <summary>
        /// Constructor to create the validation object for checking no reference to local URIs.
        /// </summary>
        public NoReferenceToLocals(DocumentTypeViewModel documentType) : base(documentType)
        {
        }

        internal override void Validate(IAMLFile document)
        {
            Errors = [];
            if (document is not CAEXDocument caexDocument)

                return;

            foreach (var extRef in caexDocument.CAEXFile.ExternalReference)
            {
                if (IsNotAllowedFileURI(extRef.Path) && !extRef.IsNewVersionReference)
                {
                    Errors.Add(new ReviewIssue
                    {
                        Description = $"The specified Uri {extRef.Path} in {extRef.TagName} is a local file URI. This file has to be published first.",
                        ReviewResult = ReviewResultEnum.Error,
                        Category = "Structuring Libraries"
                    });
                }
            }

            // Grouping by file path reports a path used by several references once, naming the
            // first reference's tag. References whose path is null or whitespace form a key that
            // is skipped.
            var extRefs = MainViewModel.LookupService.AllExternalDataReferences(caexDocument).ToList();

            // the rest is unknown and need to be reported
            foreach (var extIFaces in extRefs.GroupBy(extRef => extRef.RefURIAttribute?.FilePath))
            {
                if (!string.IsNullOrWhiteSpace(extIFaces.Key))
                {
                    if (IsNotAllowedFileURI(extIFaces.Key))
                    {
                        Errors.Add(new ReviewIssue
                        {
                            Description = $"The specified Uri {extIFaces.Key} in {extIFaces.First().TagName} is a file URI.",
                            ReviewResult = ReviewResultEnum.Error,
                            Category = "Structuring Libraries"
                        });
                    }
                }
            }
        }

        /// <summary>
        /// Returns true for a path that must be reported. An empty path counts as not allowed, a
        /// relative path is allowed only when it is a part of the container, and an absolute
        /// non-file URI such as http or https is allowed.
        /// </summary>
        private bool IsNotAllowedFileURI(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return true;

            }
            if (AllowedLocalUris.Contains(path))
                return false;
            if (!Uri.TryCreate(path, UriKind.Absolute, out Uri url))

            {
                return !MainViewModel.Instance.IsPathToContainerPart(path);
            }

            if (url.Scheme == Uri.UriSchemeFile)
            {
                // With an AML file server, a file URI is allowed only when its local path is
                // rooted and it belongs to the library server. With any other protocol, it is
                // allowed only when it matches a document marked to be published.
                bool notAllowed = AMLLibraryServerConfiguration.ActiveServer.NetworkProtocol != Engine.Services.Model.NetworkProtocolEnum.AMLFileServer;
                if (!notAllowed)
                {
                    if (!Path.IsPathRooted(url.LocalPath))
                    {
                        notAllowed = true;
                    }
                    // or not from the library server
                    else if (!AMLLibraryServerConfiguration.IsFromLibraryServer(url.ToString(), AMLFileContentType.Document))
                    {
                        notAllowed = true;
                    }
                }
                else
                {
                    // a local document that is going to be published is allowed
                    if (DocumentType.PublishingViewModel.DocumentsToPublish.Any(
                            d => d.ExternalReference != null && d.ExternalReference.PathAreEqual(url.ToString()) && d.ToBePublished))
                    {
                        notAllowed = false;
                    }
                }

                return notAllowed;
            }
            return false;
        }
    }
}
