/*
 * Models one external reference during import, with a path the user can edit. It implements
 * IDataErrorInfo so that data binding flags the Reference column when the path is not an existing
 * file and the reference's alias is not satisfied by libraries already present in TargetDocument.
 * Setting Reference writes straight through to ExternalReference.Path, so ExternalReference must
 * be assigned first. Validation also updates AliasIsResolvedWithExistingLibrary as a side effect.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services.Interfaces;

namespace Aml.Editor.ViewModels.CAEXEditors
{
  public class ExternalReferenceImportModel : INotifyPropertyChanged, IDataErrorInfo
  {
    private bool _aliasIsResolvedWithExistingLibrary;
    private string _reference;

    public string this[string columnName]
    {
      get
      {
        // Only the Reference column is validated. An empty Reference is not an error, and the
        // empty string returned means no error.
        if (columnName == "Reference")
        {
          if (!string.IsNullOrEmpty(Reference) && !ValidateReference())
            return "Reference not found! Edit the displayed Filepath.";
        }
        return "";
      }
    }

    public event PropertyChangedEventHandler PropertyChanged;

    public bool AliasIsResolvedWithExistingLibrary
    {
      get => _aliasIsResolvedWithExistingLibrary;
      set
      {
        if (_aliasIsResolvedWithExistingLibrary == value)
          return;
        _aliasIsResolvedWithExistingLibrary = value;
        OnPropertyChanged("AliasIsResolvedWithExistingLibrary");
      }
    }

    public string Error { get { return ""; } }

    public ExternalReferenceType ExternalReference { get; set; }

    public string Reference
    {
      get => _reference;
      set
      {
        if (_reference == value)
          return;
        _reference = value;
        ExternalReference.Path = value;
        OnPropertyChanged("Reference");
      }
    }

    public CAEXDocument TargetDocument { get; internal set; }

    /// <summary>
    /// Yields role class, interface class and system unit class libraries, in that order, lazily.
    /// </summary>
    internal static IEnumerable<CAEXObject> ClassLibraries(CAEXDocument document)
    {
      foreach (var roleClassLib in document.CAEXFile.RoleClassLib)
        yield return roleClassLib;
      foreach (var interFaceClassLib in document.CAEXFile.InterfaceClassLib)
        yield return interFaceClassLib;
      foreach (var systemUnitClassLib in document.CAEXFile.SystemUnitClassLib)
        yield return systemUnitClassLib;
    }

    internal bool ReferenceIsLoadedInDocument()
    {
      // Takes the path part at index 1 of each alias reference value and treats it as the library
      // name to look up.
      System.Func<ICAEXReference, string> AliasRefSelector(CAEXDocument caexDocument)
      {
        return aliasRef => CAEXPathBuilder.PathPartObjectNames(aliasRef.ReferenceAttributeValue, caexDocument.Schema, false).ElementAt(1);
      }

      System.Func<string, bool> LibraryNamePredicate()
      {
        return libName => ClassLibraries(TargetDocument).Any(r => r.Name == libName);
      }

      // Uses the document that owns the reference's XML node; when there is none, the reference
      // counts as not loaded.
      var tempDoc = CAEXDocument.Document(ExternalReference.Node);
      if (tempDoc is not null)
      {
        var aliasRefs = MainViewModel.LookupService.ElementsWithAliasReference(tempDoc.CAEXFile, ExternalReference.Alias, "").ToList();
        // True when no element uses this alias, or when every referenced library name matches a
        // library name in TargetDocument. TargetDocument must therefore be set before validation.
        return !aliasRefs.Any() || aliasRefs.Select(AliasRefSelector(tempDoc)).All(LibraryNamePredicate());
      }

      return false;
    }

    private void OnPropertyChanged(string propertyName)
    {
      PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
    }

    private bool ValidateReference()
    {
      // An existing file short-circuits validation and leaves AliasIsResolvedWithExistingLibrary
      // untouched.
      if (File.Exists(_reference))
        return true;
      AliasIsResolvedWithExistingLibrary = ReferenceIsLoadedInDocument();
      return AliasIsResolvedWithExistingLibrary;
    }
  }
}
