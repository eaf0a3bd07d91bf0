/*
 * Backs the property-grid row for one CAEX external reference, exposing its Alias and Path for
 * editing. Both setters write to the underlying ExternalReferenceType and then ask MainViewModel
 * to refresh its external reference list. Validation runs through the IDataErrorInfo indexer,
 * which uses the static IsUnique and IsUsed checks to compare against the other references of the
 * same document. Assigning the "#MERGE#" marker to Path either starts a merge or, when no path
 * exists yet, opens the file dialog, whose chosen path then comes back through the same setter.
 * The sequence editor at the end wraps each reference in its own editor and refreshes the list
 * whenever the collection changes.
 */
using Aml.Editor.ViewModels.Dialogs;
using Aml.Editor.Views;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Microsoft.Win32;
using System.IO;
using System.Windows.Threading;
using Aml.Editor.Plugin.Contracts;
using Infragistics.Controls.Editors;
using Aml.Engine.CAEX;
using System.Collections.Specialized;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public class CAEXExternalReferenceEditor : CAEXPropertyEditor, IDataErrorInfo
    {
        public CAEXExternalReferenceEditor()
        {

        }

        public CAEXExternalReferenceEditor(PropertyEditorUpdater updater, ExternalReferenceType caex) : base(updater, caex)
        { }

        #region commands

        /// <summary>
        /// A new command is created on every get; it runs the static SelectPathCommandExecute,
        /// whose argument may be the editor itself or a PropertyGridItem.
        /// </summary>
        public static RelayCommand<object> SelectPathCommand
        {
            get { return new RelayCommand<object>(SelectPathCommandExecute); }
        }

        #endregion

        [PropertySortOrder(1)]
        [Description("Describes the alias name of an external CAEX file to enable referencing elements of the external CAEX file.")]
        public string Alias
        {
            get { return Caex.Alias; }
            // The list refresh gets false here, while the Path setter passes true.
            set
            {
                Caex.Alias = value;
                MainViewModel.Instance.UpdateExternalReferenceList(Caex, false);
            }
        }

        [Browsable(false)]
        public bool IsVersionReference => Caex.IsVersionReference;

        [Browsable(false)]
        public bool IsExtensionReference => Caex.IsExtensionReference;

        [PropertySortOrder(2)]
        [DefaultValue("#MERGE#")]
        [Description("Describes the path of the external CAEX file. Absolute and relative paths are allowed. The displayed option button allows to merge the external file into the current document. If the external file is part of the current opened AutomationML container, the path is a package part URI.")]
        public string Path
        {
            get { return Caex.Path; }
            set
            {
                // Paths of version and extension references cannot be changed here; the assignment
                // is dropped without any error.
                if (IsVersionReference || IsExtensionReference) return;
                // Merge command triggered
                if (value == "#MERGE#")
                {
                    if (Caex.IsVersionReference) return;
                    if (!string.IsNullOrEmpty(Caex.Path))
                    {
                        // InvokeAsync queues the merge on the current dispatcher, so the setter
                        // returns before the merge runs.
                        Dispatcher.CurrentDispatcher.InvokeAsync(async () =>
                        {
                            await MainViewModel.Instance.MergeExternalAsync(Caex);
                        });
                    }
                    else
                    {
                        // With no path yet, the dialog is opened instead; if the user picks a
                        // file, the result is assigned back to Path as a real path.
                        SelectPathCommandExecute(this);
                    }
                    return;
                }
                Caex.Path = value;
                MainViewModel.Instance.UpdateExternalReferenceList(Caex, true);
            }
        }

        #region Properties

        /// <summary>
        /// Evaluates to null when the wrapped object is not an ExternalReferenceType.
        /// </summary>
        ExternalReferenceType Caex => CAEXObject as ExternalReferenceType;

        #endregion

        #region data error info

        /// <summary>
        /// Returns an error text for the named property, or an empty string when it is valid or is
        /// neither Alias nor Path. The empty-value check runs before the uniqueness check.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if ("Alias" == columnName)
                {
                    if (string.IsNullOrEmpty(Alias)) return "Alias is not defined";
                    if (!IsUnique(Alias, Caex)) return "Alias shall be unique.";
                }
                if ("Path" == columnName)
                {
                    if (string.IsNullOrEmpty(Path)) return "Path is not defined";
                    if (IsUsed(Path,Caex)) return "The path is already assigned to an external reference. Please enter a different path.";
                }
                return "";
            }
        }

        #endregion

        public override string ToString()
        {
            if (IsVersionReference) return "Version reference";
            return IsExtensionReference ? "Extension reference" : "External reference";
        }

        /// <summary>
        /// Returns true when no external reference other than caex has this alias and the optional
        /// names list does not contain it either. Without caex, the check runs against the open
        /// document and returns false when no document is loaded. For example, with references "A"
        /// and "B", checking alias "A" for B returns false.
        /// </summary>
        internal static bool IsUnique(string alias, ExternalReferenceType caex = null, List<string> names = null)
        {
            if (caex == null)
            {
                if (MainViewModel.Instance.CAEXDocument == null) return false;
                if (MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.All(a => a.Alias != alias))
                {
                    return names == null || names.All(a => a != alias);
                }
            }
            else 
            {
                var result = caex.CAEXDocument.CAEXFile.ExternalReference.Except(new[] { caex });
                // When caex is the only reference, only the names list can cause a clash.
                if (!result.Any())
                {
                    return names == null || names.All(a => a != alias);
                }
                if (result.All(a => a.Alias != alias))
                {
                    return names == null || names.All(a => a != alias);
                }
            }
            return false;
        }

        /// <summary>
        /// Works like IsUnique but with the result reversed: it returns true when another reference
        /// already uses the path or the names list holds it. With no caex and no open document, it
        /// returns false, so the path counts as unused.
        /// </summary>
        internal static bool IsUsed(string path, ExternalReferenceType caex = null, List<string> names = null)
        {
            if (caex == null)
            {
                if (MainViewModel.Instance.CAEXDocument == null) return false;
                if (MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.All(a => a.Path != path))
                {
                    return names != null && names.Any(a => a == path);
                }
            }
            else
            {
                if (caex.CAEXDocument.CAEXFile.ExternalReference.Except(new[] { caex }).All(a => a.Path != path))
                {
                    return names != null && names.Any(a => a == path);
                }
            }
            return true;
        }

        protected override void Init()
        {
            
        }

        /// <summary>
        /// Turns an absolute path into URI form, and makes it relative when it lies under the
        /// document's folder. For example, document C:\p\a.aml and reference C:\p\lib\b.aml give
        /// "lib/b.aml". Relative or unparseable input is returned unchanged.
        /// </summary>
        internal static string ExternalReferenceFilePath(string externalReferencePath, string? caexDocumentPath)
        {
            if (Uri.TryCreate(externalReferencePath, UriKind.Absolute, out var externalReferenceUri))
            {
                externalReferencePath = externalReferenceUri.ToString();
                if (!string.IsNullOrEmpty(caexDocumentPath) && Uri.TryCreate(caexDocumentPath, UriKind.Absolute, out var caexDocumentUri))
                {
                    var caexDocumentDir = System.IO.Path.GetDirectoryName(caexDocumentPath);
                    if (externalReferenceUri.LocalPath.StartsWith(caexDocumentDir))
                    {
                        externalReferencePath = Uri.UnescapeDataString(caexDocumentUri.MakeRelativeUri(externalReferenceUri).ToString());
                    }
                }
            }
            return externalReferencePath;
        }

        static void SelectPathCommandExecute(object arg)
        {
            if (MainViewModel.Instance.CAEXDocument == null)
            {
                return;
            }
            // Accepts the editor directly, as passed from the Path setter, or a grid item whose
            // source object is such an editor.
            if (arg is not CAEXExternalReferenceEditor editor1)
            {
                if (arg is not PropertyGridItem item) return;
                if (Views.PropertyEditor.SourceObject(item) is not CAEXExternalReferenceEditor editor2) return;
                editor1 = editor2;
            }
            OpenFileDialog dlg = new()
            {
                DefaultExt = "aml",
                Filter = "AML Files (*.aml)|*.aml",
                Title = "Select AML File"
            };

            var result = dlg.ShowDialog();
            if (result == true)
            {
                // The value goes through the Path setter, so the version and extension guard and
                // the list refresh both apply.
                editor1.Path = ExternalReferenceFilePath(dlg.FileName, MainViewModel.Instance.FilePath);
                // If AMLExternalsViewModel.ExtensionReference derives a reference from the chosen
                // path and no reference with that path exists yet, a new one with that alias and
                // path is appended to the document.
                var ext = AMLExternalsViewModel.ExtensionReference(editor1.Path);
                if(ext == null) return;
                if (MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.All(e => e.Path != ext.Path))
                {
                    MainViewModel.Instance.CAEXDocument.CAEXFile.ExternalReference.Append(new[]
                    {
                        ("Alias", (object)ext.Alias), ("Path", (object)ext.Path)
                    });
                }
            }
        }
    }

    /// <summary>
    /// Builds one CAEXExternalReferenceEditor for each ExternalReferenceType in the sequence,
    /// sharing the same updater.
    /// </summary>
    public class CAEXExternalReferenceSequenceEditor : CAEXElementSequenceEditor<CAEXExternalReferenceEditor, ExternalReferenceType>
    {
        public CAEXExternalReferenceSequenceEditor(CAEXPropertyEditor editor, PropertyEditorUpdater updater, CAEXSequence<ExternalReferenceType> CaexValues) : base(editor, updater, CaexValues,CaexValues.Select(c=>new CAEXExternalReferenceEditor(updater, c)))
        {
           
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            // The base class handles the change first; the list is then refreshed without a
            // specific reference.
            MainViewModel.Instance.UpdateExternalReferenceList(null, false);
        }
    }
}
