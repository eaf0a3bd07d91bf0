// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.Xml.Linq;
using Aml.Engine.Xml.Extensions;

namespace Aml.Engine.CAEX
{
    /// <summary>
    /// Versions of CAEX objects, linked by revisions: the new version of an object has a
    /// revision whose OldVersion names the old object, the old object one whose NewVersion names
    /// the new one (each a path, with the alias of the other document). A revision of an extension
    /// says so in its description.
    /// </summary>
    public static class CAEXVersions
    {
        private const string ExtensionMark = "Extension";

        /// <summary>
        /// Adds a revision of today's changes by the author (before the other revisions when
        /// asFirst, else after them).
        /// </summary>
        public static RevisionType New_Revision(this ICAEXWrapper caex, DateTime date, string author, bool asFirst = true)
        {
            var basic = (CAEXBasicObject)caex;
            var first = basic.Revision.First;
            var revision = basic.Revision.Append();
            if (asFirst && first != null)
            {
                revision.Node.Remove();
                first.Node.AddBeforeSelf(revision.Node);
            }
            revision.RevisionDate = date;
            revision.AuthorName = author;
            return revision;
        }

        /// <summary>
        /// The revisions that name an older version of the object.
        /// </summary>
        public static IEnumerable<RevisionType> OldRevisions(this CAEXBasicObject caex) => caex.Revision.Where(r => !string.IsNullOrEmpty(r.OldVersion));

        public static IEnumerable<CAEXObject> OldVersions(this CAEXBasicObject caex) => caex.OldRevisions().Select(r => r.OldVersionObject).Where(o => o != null);

        public static IEnumerable<CAEXObject> NewVersions(this CAEXBasicObject caex) => caex.Revision.Where(r => !string.IsNullOrEmpty(r.NewVersion)).Select(r => r.NewVersionObject).Where(o => o != null);

        /// <summary>
        /// The revisions that make the object an extension of another.
        /// </summary>
        public static IEnumerable<RevisionType> Extensions(this CAEXBasicObject caex) => caex.Revision.Where(r => r.IsExtension);

        public static bool HasOldVersion(this CAEXBasicObject caex) => caex.OldRevisions().Any();

        public static bool HasNewVersion(this CAEXBasicObject caex) => caex.Revision.Any(r => !string.IsNullOrEmpty(r.NewVersion));

        /// <summary>
        /// Whether a revision of the object names a newer version of the object with the name.
        /// </summary>
        public static bool HasNewVersion(this CAEXBasicObject caex, string name)
            => caex.Revision.Where(r => !string.IsNullOrEmpty(r.NewVersion)).Any(r => CAEXPathBuilder.PathPartObjectNames(r.NewVersion, caex.CAEXSchema()).Contains(name) || r.NewVersionObject?.Name == name);

        /// <summary>
        /// Whether the object is a new version of the other object.
        /// </summary>
        public static bool IsNewVersion(this CAEXObject caex, CAEXObject other)
            => other != null && caex.OldRevisions().Any(r => !r.IsExtension && Names(r.OldVersion, r.OldVersionObject, other));

        /// <summary>
        /// Whether the object extends the other object.
        /// </summary>
        public static bool IsExtendedVersion(this CAEXObject caex, CAEXObject other)
            => other != null && caex.OldRevisions().Any(r => r.IsExtension && Names(r.OldVersion, r.OldVersionObject, other));

        private static bool Names(string path, CAEXObject resolved, CAEXObject other)
            => other.Equals(resolved) || (resolved == null && CAEXPathBuilder.RemoveAlias(path) == other.CAEXPath());

        /// <summary>
        /// The path of the object with the alias of its document.
        /// </summary>
        public static string ExternalPath(this CAEXObject caex, string alias) => CAEXPathBuilder.ExternalPath(caex, alias);

        /// <summary>
        /// The libraries that the classes and revisions of the library refer to.
        /// </summary>
        public static IEnumerable<CAEXObject> AllLibraryReferences(this CAEXObject library)
        {
            var document = library.CAEXDocument;
            if (document == null) return Enumerable.Empty<CAEXObject>();
            return CAEXReference.All(library.Node).Where(r => !CAEXReference.InternalLinkAttributes.Contains(r.ReferenceAttributeName))
                .Select(r => r.ReferenceAttributeValue).Where(v => !string.IsNullOrEmpty(v) && !Services.LookupService.IsID(v)).Distinct()
                .Select(v => document.FindByPath(v, true)?.Library()).Where(l => l != null).Distinct().ToList();
        }

        internal static bool IsExtensionComment(string comment) => comment?.StartsWith(ExtensionMark, StringComparison.Ordinal) == true;

        internal static string ExtensionComment(string text) => string.IsNullOrEmpty(text) ? ExtensionMark : ExtensionMark + " " + text;
    }

    public partial class RevisionType
    {
        private CAEXObject Resolve(string path)
            => string.IsNullOrEmpty(path) ? null : CAEXDocument?.FindByPath(path, true) ?? (Node.Document == null ? null : CAEXDocument?.FindByPath(CAEXPathBuilder.RemoveAlias(path)));

        public CAEXObject OldVersionObject => Resolve(OldVersion);

        public CAEXObject NewVersionObject => Resolve(NewVersion);

        /// <summary>
        /// Whether the revision makes its object a new version of an older one.
        /// </summary>
        public bool IsNewVersion => !string.IsNullOrEmpty(OldVersion) && string.IsNullOrEmpty(NewVersion) && !IsExtension;

        /// <summary>
        /// Whether the revision makes its object an extension of the older one.
        /// </summary>
        public bool IsExtension => CAEXVersions.IsExtensionComment(Description);

        public void MakeExtension(string extensionText) => Description = CAEXVersions.ExtensionComment(extensionText);
    }
}
