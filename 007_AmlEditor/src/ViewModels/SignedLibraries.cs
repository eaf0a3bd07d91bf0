using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Linq;
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Engine.CAEX;
using Aml.Engine.Resources.Catalogue;
using Aml.Engine.Services.Signing;

namespace Aml.Editor.ViewModels
{
    /// <summary>
    /// The signature checks of the libraries of the open document and its external references: a
    /// library whose name, version and CAEX version are published in the library catalogue of a
    /// server the editor reads from is verified when its content matches the signature of that
    /// version, of one of its revisions or that the library carries. Verified libraries are
    /// locked against editing; a published version whose content differs is an invalid version.
    /// </summary>
    public class SignedLibraries : ViewModelBase
    {
        private readonly ConcurrentDictionary<AMLLibraryServerConfiguration.VerifiedLibrary, string> _services = new();
        private bool _hasInvalidVersions;

        /// <summary>
        /// The published libraries of each loaded document, by their library element.
        /// </summary>
        public ConcurrentDictionary<CAEXDocument, Dictionary<XElement, AMLLibraryServerConfiguration.VerifiedLibrary>> PublishedDocuments { get; } = new();

        /// <summary>
        /// True when a loaded library claims a published version but does not match its signature.
        /// </summary>
        public bool HasInvalidVersions
        {
            get => _hasInvalidVersions;
            set => Set(ref _hasInvalidVersions, value);
        }

        /// <summary>
        /// Checks the libraries of the document against the library catalogues and keeps the
        /// results, replacing those of an earlier check of the document.
        /// </summary>
        public async Task LoadDocumentLibraries(CAEXDocument document, bool isExternal)
        {
            if (document?.CAEXFile == null)
                return;
            var libraries = await Task.Run(() => document.CAEXFile.OfType<IDigitalSigned>().ToList()
                .Select(library => Verify(library, isExternal)).Where(l => l != null).Select(l => l.Value).ToList()).ConfigureAwait(false);
            PublishedDocuments[document] = libraries.ToDictionary(l => l.Node, l => l.Library);
            UpdateInvalidVersions();
        }

        private (XElement Node, AMLLibraryServerConfiguration.VerifiedLibrary Library)? Verify(IDigitalSigned library, bool isExternal)
        {
            var caexLibrary = (CAEXObject)library;
            foreach (var server in AMLLibraryServerConfiguration.Instance.ReadServerCollection)
            {
                if (!server.IsPublicLibraryVersion(caexLibrary, out var version))
                    continue;
                var signer = new ECDSASigningService();
                var signatures = new List<string>();
                for (ISignedLibraryVersion state = version; state != null; state = state.Revision)
                    signatures.Add(state.Signature);
                // A library signed with "embed" carries its signature, and the catalogue holds none.
                signatures.Add(CAEXSignatureHeader.Signature(caexLibrary));
                // The version's own key comes first; the key of the catalogue is the fallback.
                var publicKey = string.IsNullOrEmpty(version.PublicKey) ? server.LibraryCatalog?.PublicKey : version.PublicKey;
                var verified = new AMLLibraryServerConfiguration.VerifiedLibrary
                {
                    LibraryName = caexLibrary.Name,
                    LibType = caexLibrary.TagName,
                    Version = version,
                    IsExternal = isExternal,
                    Verified = signatures.Any(signature => signer.VerifySignature(caexLibrary, signature, publicKey))
                };
                _services[verified] = server.ServiceName;
                return (caexLibrary.Node, verified);
            }
            return null;
        }

        public void UnloadDocument(CAEXDocument document)
        {
            if (document != null && PublishedDocuments.TryRemove(document, out var libraries))
            {
                foreach (var library in libraries.Values)
                    _services.TryRemove(library, out _);
            }
            UpdateInvalidVersions();
        }

        public void UnloadAll()
        {
            PublishedDocuments.Clear();
            _services.Clear();
            UpdateInvalidVersions();
        }

        private void UpdateInvalidVersions()
            => HasInvalidVersions = PublishedDocuments.Values.SelectMany(v => v.Values).Any(l => !l.Verified);

        private AMLLibraryServerConfiguration.VerifiedLibrary Find(ICAEXWrapper library)
        {
            if (library?.Node == null)
                return null;
            var document = CAEXDocument.Document(library.Node);
            if (document == null || !PublishedDocuments.TryGetValue(document, out var libraries))
                return null;
            return libraries.TryGetValue(library.Node, out var verified) ? verified : null;
        }

        /// <summary>
        /// True when the object is a library that matches the signature of its published version.
        /// </summary>
        public bool IsSigned(ICAEXWrapper caexObject) => Find(caexObject)?.Verified ?? false;

        /// <summary>
        /// True when the object lies inside a library that matches the signature of its published
        /// version.
        /// </summary>
        public bool IsElementOfSignedLibrary(ICAEXWrapper caexObject)
        {
            for (var parent = caexObject?.CAEXParent; parent != null; parent = parent.CAEXParent)
            {
                if (parent is IDigitalSigned)
                    return IsSigned(parent);
            }
            return false;
        }

        /// <summary>
        /// Whether the library matches the signature of its published version, with the name of
        /// the service that publishes it; null when the library is not published.
        /// </summary>
        public bool? GetVerificationState(IDigitalSigned signedObject, out string service)
        {
            service = null;
            var verified = Find(signedObject);
            if (verified == null)
                return null;
            _services.TryGetValue(verified, out service);
            return verified.Verified;
        }
    }
}
