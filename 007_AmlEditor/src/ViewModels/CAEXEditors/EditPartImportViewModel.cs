/*
 * Builds the state of a dialog that lists a CAEX document's external links: referenced CAEX files
 * and external data files. The constructor wraps each external reference that has a non-empty path
 * and sets the two Has flags. LoadExternalDataList then merges the located references into a
 * scratch document to find the ExternalDataConnector interface classes. It collects the document's
 * ExternalInterface elements whose alias reference points to one of those classes, adds the
 * document's own external data references, and groups them all by file path. HasExternalReference
 * must be final before LoadExternalDataList runs, because that method reads it.
 */
using System.Collections.Generic;
using System.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using System.IO;
using Aml.Editor.MVVMBase;
using Aml.Engine.AmlObjects;

namespace Aml.Editor.ViewModels.CAEXEditors
{
  public class EditPartImportViewModel : DialogViewModel
  {
    private bool _hasExternalData;
    private bool _hasExternalReference;

    public EditPartImportViewModel(CAEXDocument document)
    {
      Title = "External links of " + document.CAEXFile.FileName;
      Document = document;

      HasCancelButton = true;
      HasOkButton = true;
      HasCloseButton = false;
      // Set first from the raw count, then recomputed after filtering. For example, two references
      // that both have an empty Path give true here, then an empty list and false below. With no
      // references at all, ExternalReferences stays null, which is acceptable only because
      // LoadExternalDataList reads it only when this flag is true.
      HasExternalReference = document.CAEXFile.ExternalReference.Count > 0;
      if (HasExternalReference)
      {
        ExternalReferences = new List<ExternalLinkViewModel>(document.CAEXFile.ExternalReference.Where(e => !string.IsNullOrEmpty(e.Path)).Select(ext => new ExternalLinkViewModel(ext)));
        HasExternalReference = ExternalReferences.Count > 0;
      }

      LoadExternalDataList();

      // LoadExternalDataList always assigns ExternalData, so reading Count here does not depend on
      // any reference being present.
      HasExternalData = ExternalData.Count > 0;
    }

    private void LoadExternalDataList()
    {
      var externalConnectors = new List<ExternalInterfaceType>();
      if (HasExternalReference)
      {
        // The scratch document takes the schema of the main view model's document and a file name
        // inside the directory of the opened file. Referenced libraries are merged into it rather
        // than into Document.
        var tempDocument = CAEXDocument.New_CAEXDocument(MainViewModel.Instance.CAEXDocument.Schema);
        tempDocument.CAEXFile.FileName = Path.Combine(MainViewModel.Instance.CurrentOpenedAmlFileDirectory, "TempFile.aml");
        var merge = ServiceLocator.GetService<IMerge>();

        if (ExternalReferences.Count > 0)
        {
          // Only links whose target was found are merged. Each reference is deep-copied and
          // inserted into the scratch document, so the merge works on the copy.
          foreach (var extLink in ExternalReferences.Where(e => e.IsLocated))
          {
            var extRef = ((ExternalReferenceType) extLink.CAEXObject)?.Copy(true, true) as ExternalReferenceType;
            extRef = tempDocument.CAEXFile.ExternalReference.Insert(extRef, true)!;
            merge.Merge(tempDocument, extRef, out _);
          }

          // The ExternalDataConnector class itself plus every class reaching it through
          // AllClassReferencesDeep form the candidate set. If the base class is not found, the set
          // is null and no alias-based connectors are added.
          var interfaceClass = MainViewModel.LookupService.FindByPath(tempDocument, "AutomationMLInterfaceClassLib/AutomationMLBaseInterface/ExternalDataConnector", true);
          var externalDataConnectorClasses = interfaceClass?.Yield().Concat(MainViewModel.LookupService.AllClassReferencesDeep(tempDocument, "AutomationMLInterfaceClassLib/AutomationMLBaseInterface/ExternalDataConnector", "InterfaceClass"))
                                                            .Select(e => new { externalDataConnectorClass = e, Path = e.CAEXPath() });
          // The alias references are taken from Document's own CAEX file, not from the scratch
          // document, so the collected interfaces belong to Document.
          var aliasRefs = MainViewModel.LookupService.AllElementsWithAliasReference(Document.CAEXFile, "ExternalInterface").SelectMany(s => s);
          if (externalDataConnectorClasses != null)
          {
            // Each alias reference value is passed through RemoveAlias and then compared by exact
            // string with each candidate class's CAEXPath. A match adds the referencing element as
            // an ExternalInterfaceType.
            externalConnectors.AddRange(aliasRefs
                                        .Select(aliasRef => new { aliasRef, reference = CAEXPathBuilder.RemoveAlias(aliasRef.ReferenceAttributeValue) })
                                        .Select(a => new { a, dataConnectorClasses = externalDataConnectorClasses.ToList() })
                                        .Where(a => a.dataConnectorClasses.Any(c => c.Path == a.a.reference))
                                        .Select(a => (ExternalInterfaceType) a.a.aliasRef.CaexObject));
          }
        }
      }

      // Interfaces are grouped by the FilePath of their RefURI attribute. A missing attribute
      // gives a null key, and null or empty keys are dropped, so two interfaces pointing at the
      // same file become a single row.
      var groups = externalConnectors.Concat(MainViewModel.LookupService.AllExternalDataReferences(Document))
                                     .ToList()
                                     .GroupBy(extRef => extRef.RefURIAttribute?.FilePath);
      ExternalData = new List<ExternalLinkViewModel>(groups.Where(g => !string.IsNullOrEmpty(g.Key)).Select(group => new ExternalLinkViewModel(group)));
    }

    public CAEXDocument Document { get; }

    public List<ExternalLinkViewModel> ExternalData { get; set; }

    public List<ExternalLinkViewModel> ExternalReferences { get; set; }

    public bool HasExternalData
    {
      get => _hasExternalData;
      set => Set(ref _hasExternalData, value);
    }

    public bool HasExternalReference
    {
      get => _hasExternalReference;
      set => Set(ref _hasExternalReference, value);
    }
  }
}
