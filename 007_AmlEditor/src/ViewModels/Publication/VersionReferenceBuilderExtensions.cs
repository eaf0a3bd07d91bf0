/*
 * Records revision links between objects of the main document and of one older document. Each
 * object yielded by the main document's CAEXFile is looked up in the older document by its CAEX
 * path, and pairs with different versions get revisions pointing to each other. Library objects
 * then have their class descendants followed through existing revision entries that name the older
 * document. This also links classes whose path differs between the versions.
 */
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Aml.Editor.ViewModels.Publication
{
    partial class VersionReferenceBuilder
    {
        private bool CreateVersionRelations(PublishedDocumentViewModel oldVersionedDocument)
        {
            //CAEX data of old and new version are checked for object with matching version attributes.

            foreach (CAEXObject newObjectVersion in _mainDocument.CAEXDocument.CAEXFile)
            {
                string path = newObjectVersion.CAEXPath(); //with respect to new version
                CAEXObject oldObjectVersion = oldVersionedDocument.CAEXDocument.FindByPath(path, true);
                if (CreateVersionRelation(oldObjectVersion, newObjectVersion, oldVersionedDocument))
                {
                    // CAEXObject as the default family means all descendants for non-library
                    // objects; library objects walk only their own class family.
                    // CreateVersionRelation returns true in every path, so this pass runs for each
                    // object.
                    Type familyType = typeof(CAEXObject);
                    if(newObjectVersion is RoleClassLibType)
                    {
                        familyType = typeof(RoleFamilyType);
                    }
                    else if (newObjectVersion is InterfaceClassLibType)
                    {
                        familyType = typeof(InterfaceFamilyType);
                    }
                    else if (newObjectVersion is AttributeTypeLibType)
                    {
                        familyType = typeof(AttributeFamilyType);
                    }
                    else if (newObjectVersion is SystemUnitClassLibType)
                    {
                        familyType = typeof(SystemUnitFamilyType);
                    }
                    foreach (CAEXObject child in ((CAEXWrapper)newObjectVersion).Descendants(familyType))
                    {
                        // Revision entries for the older document start with its alias followed by
                        // "@"; removing the alias leaves the path within the older document.
                        string alias = oldVersionedDocument.ExternalReference.Alias + "@";
                        RevisionType revision = child.Revision.FirstOrDefault(r => r.OldVersion != null && r.OldVersion.StartsWith(alias));
                        if(revision != default)
                        {
                            string childOldPath = revision.OldVersion.RemoveAlias();
                            CAEXObject childOldVersion = oldVersionedDocument.CAEXDocument.FindByPath(childOldPath, true);
                            CreateVersionRelation(childOldVersion, child, oldVersionedDocument);
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// If the older object is missing, or has the same version, any revision on the new object
        /// that names the older document's alias is removed. Otherwise the new object gets an
        /// OldVersion revision, but only if it has none for that alias yet. The older object gets a
        /// NewVersion revision pointing back under the main alias. Both are stamped with the
        /// current time and user name.
        /// </summary>
        private bool CreateVersionRelation(CAEXObject oldObjectVersion, CAEXObject newObjectVersion, PublishedDocumentViewModel oldDocumentVersion)
        {
            if(oldObjectVersion == null)
            {
                //The object is not present in the older document version. So no reverse reference is needed.
                //New references in old versioned documents are deleted.
                newObjectVersion
                    .Revision
                    .FirstOrDefault(r => r.OldVersion.AliasFromReference() == oldDocumentVersion.ExternalReference.Alias)
                    ?.Remove();
                    
                return true;
            }
            
            // Example: an older 1.0.0 and a newer 1.1.0 differ, so the new object records where
            // 1.0.0 lives and the older object records where 1.1.0 lives.
            if (oldObjectVersion.Version == newObjectVersion.Version)
            {
                //New references in old versioned documents are deleted.
                newObjectVersion
                    .Revision
                    .FirstOrDefault(r => r.OldVersion.AliasFromReference() == oldDocumentVersion.ExternalReference.Alias)
                    ?.Remove();
            }
            else
            {
                if (newObjectVersion
                    .Revision
                    .FirstOrDefault(r => r.OldVersion.AliasFromReference() == oldDocumentVersion.ExternalReference.Alias) == default)
                {

                    newObjectVersion.New_Revision(DateTime.Now, System.Environment.UserName)
                        .OldVersion = oldObjectVersion.ExternalPath(oldDocumentVersion.ExternalReference.Alias);
                }
                oldObjectVersion.New_Revision(DateTime.Now, System.Environment.UserName)
                    .NewVersion = newObjectVersion.ExternalPath(_mainAlias);
            }
            return true;
        }
    }
}
