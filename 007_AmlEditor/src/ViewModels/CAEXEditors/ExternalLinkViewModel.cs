/*
 * Represents one row of the external links dialog: a referenced CAEX file, a single external data
 * interface, or a group of interfaces that share a file path. Each constructor sets Relationship,
 * FilePath and CAEXObject, then calls ValidateLocation, whose outcome in IsLocated seeds
 * AddAsPart. While a row is not located, SearchFileCommand lets the user pick a file filtered by
 * the relationship's extension and then marks the row located. LocalizedFile runs ValidateLocation
 * again on every read, so reading it can change IsLocated and LocalizedDocument.
 */
using System;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows.Input;
using Microsoft.Win32;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.Resources;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;

namespace Aml.Editor.ViewModels.CAEXEditors
{
  public class ExternalLinkViewModel : ViewModelBase
  {
    private bool _addAsPart;
    private RelayCommand<object> _command;
    private string _filePath;
    private bool _isLocated;
    private string _relationship;
    

    internal IGrouping<string, ExternalInterfaceType> Group { get; }

    public ExternalLinkViewModel(ExternalReferenceType externalReference)
    {
      // External references always use the file-name part of the Library relationship type name.
      Relationship = Path.GetFileName(AutomationMLContainer.RelationshipType.Library.Name);
      FilePath = (externalReference).Path;
      CAEXObject = externalReference;
      ValidateLocation();
      AddAsPart = IsLocated;
    }

    public string UriString
    {
      get
      {
        // Adds a leading "/" when the attribute value is rooted but FilePath is not. For example,
        // Value "/geo/a.dae" with FilePath "geo/a.dae" returns "/geo/a.dae".
        if (string.IsNullOrEmpty(RefURIAttributeType?.Value))
          return FilePath;
        if (FilePath[0] != '/' && RefURIAttributeType.Value[0] == '/')
          return "/" + FilePath;
        return FilePath;
      }
    }

    public ExternalLinkViewModel(ExternalInterfaceType externalData)
    {
      // PLCopenXML is checked before COLLADA; any other interface falls back to AnyContent.
      if (AutomationMLInterfaceClassLib.IsPLCopenXMLInterface(externalData))
        Relationship = Path.GetFileName(AutomationMLContainer.RelationshipType.PLCopenXml.Name);
      else if (AutomationMLInterfaceClassLib.IsCOLLADAInterface(externalData))
        Relationship = Path.GetFileName(AutomationMLContainer.RelationshipType.Collada.Name);
      else
        Relationship = Path.GetFileName(AutomationMLContainer.RelationshipType.AnyContent.Name);
      var refrURIAttrib = externalData.RefURIAttribute;
      if (refrURIAttrib != null)
      {
        RefURIAttributeType = refrURIAttrib;
        FilePath = refrURIAttrib.FilePath;
      }

      CAEXObject = externalData;
      // Without a file path, validation is skipped, so IsLocated stays false and AddAsPart becomes
      // false.
      if (!string.IsNullOrEmpty(FilePath))
      {
        ValidateLocation();
      }
      AddAsPart = IsLocated;
    }

    internal bool IsTrimmed { get; set; }

    /// <summary>
    /// The first interface of the group supplies the relationship and path. Every member shares the
    /// same key, which is that FilePath.
    /// </summary>
    public ExternalLinkViewModel(IGrouping<string, ExternalInterfaceType> group) : this(group.First())
    {
      Group = group;
    }

    public bool AddAsPart
    {
      get => _addAsPart;
      set => Set(ref _addAsPart, value);
    }
    public CAEXBasicObject CAEXObject { get; }

    public string FilePath
    {
      get => _filePath;
      set => Set(ref _filePath, value);
    }

    public RefURIAttributeType RefURIAttributeType { get; internal set; }

    public bool IsLocated
    {
      get => _isLocated;
      set => Set(ref _isLocated, value);
    }

    public string LocalizedFile => ValidateLocation();

    public CAEXDocument LocalizedDocument { get; set; }

    public string Relationship
    {
      get => _relationship;
      set => Set(ref _relationship, value);
    }

    public ICommand SearchFileCommand
    {
      get { return _command ??= new RelayCommand<object>(SearchFileCommandExecute, SearchFileCommandCanExecute); }
    }

    private bool SearchFileCommandCanExecute(object parameter)
    {
      // The search command is enabled only while the target has not been found.
      return !IsLocated;
    }

    private void SearchFileCommandExecute(object parameter)
    {
      var dlg = new OpenFileDialog
                {
                  DefaultExt = AMLContainerPartEditor.Extensions[Relationship],
                  Filter = Relationship + " file (*" + AMLContainerPartEditor.Extensions[Relationship] + ")|*" +
                           AMLContainerPartEditor.Extensions[Relationship],
                  Title = "Select a file to be added to the AML Container."
                };
      var result = dlg.ShowDialog();
      // A cancelled or closed dialog leaves FilePath and IsLocated unchanged.
      if (result == null || result == false)
        return;

      FilePath = dlg.FileName;
      IsLocated = true;
    }

    private string ValidateLocation()
    {
      // For a reference, location means the referenced document could be loaded. The result is
      // that document's file name with ".aml" appended if missing, or null when loading failed.
      var extRef = CAEXObject as ExternalReferenceType;
      if (extRef != null)
      {
        var caexDoc = ValidateReference(extRef);
        if (caexDoc is not null)
        {
          LocalizedDocument = caexDoc;
          var filePath = caexDoc.CAEXFile.FileName;
          if (!filePath.EndsWith(".aml"))
            filePath += ".aml";
          return filePath;
        }

        return null;
      }

      // For a data file, FilePath with its leading slashes trimmed is first resolved against the
      // process's current directory. If no file exists there, it is combined with the main file's
      // directory when that file exists on disk, otherwise with the owning document's FilePath.
      // For example, "/geo/a.dae" with main file C:\p\m.aml gives C:\p\geo\a.dae.
      var parentPath = File.Exists(MainViewModel.Instance.FilePath) ? Path.GetDirectoryName(MainViewModel.Instance.FilePath) : CAEXObject.CAEXDocument.FilePath;
      var fullPath = Path.GetFullPath(FilePath.TrimStart('/'));
      if (!File.Exists(fullPath))
      {
        fullPath = string.IsNullOrEmpty(parentPath) ? "" : Path.Combine(parentPath, FilePath.TrimStart('/'));
      }

      // The path is returned even when no file exists there, and it is "" when there was no parent
      // to combine with; IsLocated records whether the file exists.
      IsLocated = !string.IsNullOrEmpty(fullPath) && File.Exists(fullPath);

      return fullPath;
    }

    private CAEXDocument ValidateReference(ExternalReferenceType externalReference)
    {
      // The resolver is registered only around this single load and unregistered right after it.
      ServiceLocator.BeginService(ExternalReferenceResolver.Register, out ExternalReferenceResolver service);
      var (caexDoc, _) = service.LoadOrGetReferencedDocument(externalReference);
      ServiceLocator.EndService(ExternalReferenceResolver.UnRegister, service);
      IsLocated = caexDoc != null;
      return caexDoc;
    }
  }
}
