/*
 * Links a new class and its published predecessor in both directions: the new class gets an
 * OldVersion revision and the published class gets a NewVersion revision, each pointing at the new
 * class path. The links are built only when both libraries already carry a matching library-level
 * revision, whose reference supplies the alias. Both edits share one undo transaction.
 */
using System;
using System.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair;

public class ClassVersionRelationIssue : ReviewIssue
{
    private readonly CAEXObject _publishedOldVersion;

    public ClassVersionRelationIssue(CAEXObject newClass, CAEXObject publishedClass)
    {
        CAEXObject = newClass;
        _publishedOldVersion = publishedClass;
    }

    protected override void RepairCommandExecute(object parameter)
    {
        var newClass = (CAEXObject)CAEXObject;
        var newLibrary = newClass.Library();
        // The library must already have a backward revision whose reference ends with its own
        // name; the alias of that reference is reused for the class link.
        var newRevision = newLibrary.Revision.FirstOrDefault(r => !string.IsNullOrEmpty(r.OldVersion) && r.OldVersion.EndsWith(newLibrary.Name));
        if (newRevision is null)
        {
            Description = "No repair: A library version relation should be defined.";
            return;
        }

        var oldLibrary = _publishedOldVersion.Library();
        // The published library likewise needs a forward revision ending with its own name, or
        // nothing is changed.
        var publishedRevision = oldLibrary.Revision.FirstOrDefault(r => !string.IsNullOrEmpty(r.NewVersion) && r.NewVersion.EndsWith(oldLibrary.Name));
        if (publishedRevision is null)
        {
            Description = "No repair: A library version relation should be defined.";
            return;
        }

        var alias = CAEXPathBuilder.AliasFromReference(newRevision.OldVersion, newLibrary.CAEXSchema());

        var classPath = newClass.CAEXPath();
        MainViewModel.BeginTransaction("Create mutual version links for " + newClass.Name, oldLibrary.CAEXDocument);
        // Appending is skipped when a backward link to this path already exists, so a repeated
        // repair adds no duplicate; an alias A and path P give A@P.
        if (newClass.Revision.FirstOrDefault(r => !string.IsNullOrEmpty(r.OldVersion) && r.OldVersion.EndsWith(classPath)) is null)
        {
            newClass.Revision.Append().OldVersion = $"{alias}@{classPath}";
        }

        alias = CAEXPathBuilder.AliasFromReference(publishedRevision.NewVersion, oldLibrary.CAEXSchema());
        if (_publishedOldVersion.Revision.FirstOrDefault(r => !string.IsNullOrEmpty(r.NewVersion) && r.NewVersion.EndsWith(classPath)) is null)
        {
            _publishedOldVersion.Revision.Append().NewVersion = $"{alias}@{classPath}";
        }
        // This closes the transaction opened above, so both appends undo together; the early
        // returns happen before it is opened.
        MainViewModel.EndTransaction();
        Description = "Mutual version relation created for " + classPath;
        ReviewResult = ReviewResultEnum.Verified;
        HasRepairMethod = false;
    }

    public override string RepairTip => "Create a Version relation";
}
