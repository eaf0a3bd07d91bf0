/*
 * Lets a user pick libraries and instance hierarchies from another CAEX document and copy them
 * into a target document. A constructor loads the source from a file path or a stream and, for a
 * path, may validate it. PopulateCollection then wraps each top-level library of the source in a
 * selection item, and the constructor clears the selection of items whose name already exists in
 * the target. When the dialog is confirmed, OkCommandExecute may first convert the source to the
 * target schema. It then imports each selected item by kind, removes replaced libraries and
 * records the imported kinds as flags in ImportedCategories. TargetDocument and SourceFilePath
 * must be set before PopulateCollection runs, because it reads both.
 */
namespace Aml.Editor.ViewModels.CAEXEditors
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Windows;

    using Aml.Editor.Util;
    using Aml.Engine.CAEX;
    using Aml.Engine.CAEX.Extensions;

    using ViewModels.EditorViewModels;

    /// <summary>
    /// Dialog view model holding the source document, the target document and the selectable list;
    /// the base class supplies the OK and Cancel handling that OkCommandExecute extends.
    /// </summary>
    public class LibraryImportFromFileViewModel : DialogViewModel
    {
        /// <summary>
        /// Stays null when the file does not exist, when loading throws, or when validation rejects
        /// the document, and in each of those cases the selection list stays empty.
        /// </summary>
        internal CAEXDocument SourceDocument;

        /// <summary>
        /// The list shown in the dialog; both constructors create it before loading, so it is never
        /// null even when loading fails.
        /// </summary>
        protected CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel> _importedLibraries;
        protected string _sourceFileName;
        protected string _sourceFilePath;

        /// <summary>
        /// Loads the source from a path. A missing file returns at once with an empty list and no
        /// TargetDocument; a load exception is reported in a message box and leaves the view model
        /// in that same empty state.
        /// </summary>
        public LibraryImportFromFileViewModel(CAEXDocument targetDocument, string filename)
        {
            this.HasOkButton = true;
            this.HasCancelButton = true;
            this.HasCloseButton = false;

            this._importedLibraries = new CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel>();
            if (!File.Exists(filename)) return;

            try
            {
                this.SourceDocument = CAEXDocument.LoadFromFile(filename, false);

                // With the CheckCAEX setting on, a document that fails validation is dropped and
                // nothing beyond the empty list is set; a valid document gets the same setup as
                // the unchecked branch below.
                if ((bool)AMLConfig.Instance.GetPropertyValue("CheckCAEX"))
                {
                    bool valid = MainViewModel.Instance.Validate(this.SourceDocument, false);
                    if (!valid)
                    {
                        this.SourceDocument = null;
                    }
                    else
                    {
                        this.TargetDocument = targetDocument;
                        this.SourceFileName = Path.GetFileNameWithoutExtension(filename);
                        this.SourceFilePath = filename;

                        // Must follow the assignments above, because PopulateCollection reads
                        // TargetDocument for the existing-name checks and SourceFilePath for each
                        // item's file name.
                        this.PopulateCollection(targetDocument);

                        // Set default sort order to 'Name'
                        this.ImportedLibraries.CaexCollection.SortDescriptions.Add(new SortDescription(nameof(CAEXObjectSelectionViewModel.Name), ListSortDirection.Ascending));

                        // Initially all objects are selected
                        this.ImportedLibraries.SelectAll = true;
                        // Order matters: SelectAll marks every item first, and the loop below then
                        // deselects those whose name is already in the target, so existing
                        // libraries are not replaced unless the user selects them.
                        this.ImportedLibraries.MergeAll = false;
                        this.ImportedLibraries.TransformAll = false;

                        // Do not select existing objects
                        foreach (CAEXObjectSelectionViewModel o in this.ImportedLibraries.CAEXObjectCollection)
                        {
                            if (o.IsExisting)
                                o.IsSelected = false;
                        }
                    }
                }
                else
                {
                    this.TargetDocument = targetDocument;
                    this.SourceFileName = Path.GetFileNameWithoutExtension(filename);
                    this.SourceFilePath = filename;

                    this.PopulateCollection(targetDocument);

                    // Set default sort order to 'Name'
                    this.ImportedLibraries.CaexCollection.SortDescriptions.Add(new SortDescription(nameof(CAEXObjectSelectionViewModel.Name), ListSortDirection.Ascending));

                    // Initially all objects are selected
                    this.ImportedLibraries.SelectAll = true;
                    this.ImportedLibraries.MergeAll = false;
                    this.ImportedLibraries.TransformAll = false;

                    // Do not select existing objects
                    foreach (CAEXObjectSelectionViewModel o in this.ImportedLibraries.CAEXObjectCollection)
                    {
                        if (o.IsExisting)
                            o.IsSelected = false;
                    }
                }
            }
            catch (Exception ex)
            {
                // The message combines the outer exception text and, when present, the inner one,
                // so detail carried only by an inner exception is not lost.
                StringBuilder sb = new StringBuilder();
                sb.AppendLine($"The AMLDocument {filename} is not a well formed CAEX file!\n\r");
                sb.AppendLine(ex.Message);
                if (ex.InnerException != null)
                    sb.AppendLine(ex.InnerException.Message);
                sb.AppendLine("\n\rThe document is not loaded!\n\r");
                MessageBox.Show(sb.ToString(), "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);

                return;
            }
        }

        /// <summary>
        /// Loads the source from a stream and takes the file name and path from the FileName value
        /// stored inside the loaded document. Unlike the path constructor, there is no validation
        /// step and a load exception is not caught, so it reaches the caller.
        /// </summary>
        public LibraryImportFromFileViewModel(CAEXDocument targetDocument, Stream filename)
        {
            this.HasOkButton = true;
            this.HasCancelButton = true;
            this.HasCloseButton = false;

            this._importedLibraries = new CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel>();

            this.SourceDocument = CAEXDocument.LoadFromStream(filename, false);
            this.TargetDocument = targetDocument;
            // The backing fields are written directly, so no property change notification is
            // raised during construction.
            this._sourceFileName = Path.GetFileNameWithoutExtension(this.SourceDocument.CAEXFile.FileName);
            this._sourceFilePath = this.SourceDocument.CAEXFile.FileName;

            this.PopulateCollection(targetDocument);

            // Set default sort order to 'Name'
            this.ImportedLibraries.CaexCollection.SortDescriptions.Add(new SortDescription(nameof(CAEXObjectSelectionViewModel.Name), ListSortDirection.Ascending));

            // Initially all objects are selected
            this.ImportedLibraries.SelectAll = true;
            this.ImportedLibraries.MergeAll = false;
            this.ImportedLibraries.TransformAll = false;

            // Do not select existing objects
            foreach (CAEXObjectSelectionViewModel o in this.ImportedLibraries.CAEXObjectCollection)
            {
                if (o.IsExisting)
                    o.IsSelected = false;
            }
        }

        /// <summary>
        /// Reset to Nothing at the start of OkCommandExecute, then one flag is ORed in for each
        /// kind that had at least one item imported. For example, importing one RoleClassLib and
        /// two InstanceHierarchies gives RcLib | IH, that is 2 | 8 = 10.
        /// </summary>
        public ImportedCategoriesEnum ImportedCategories { get; set; }

        public CAEXCollectionSelectionViewModel<CAEXObjectSelectionViewModel> ImportedLibraries
        {
            get => this._importedLibraries;
            set => this.Set(ref this._importedLibraries, value, nameof(this.ImportedLibraries));
        }

        public string OriginalFile { get; internal set; }

        public string SourceFileName
        {
            get => this._sourceFileName;
            set => this.Set(ref this._sourceFileName, value, nameof(this.SourceFileName));
        }

        public string SourceFilePath
        {
            get => this._sourceFilePath;
            set => this.Set(ref this._sourceFilePath, value, nameof(this.SourceFilePath));
        }

        public CAEXDocument TargetDocument { get; set; }

        /// <summary>
        /// Runs the same import as the OK button with a null command parameter, so the base OK
        /// handling also runs.
        /// </summary>
        internal void ImportLibraries()
        {
            this.OkCommandExecute(null);
        }

        /// <summary>
        /// Imports the selected items into TargetDocument in a fixed order: attribute type
        /// libraries, interface class libraries, role class libraries, system unit class libraries,
        /// then instance hierarchies.
        /// </summary>
        protected override void OkCommandExecute(object parameter)
        {
            this.ImportedCategories = ImportedCategoriesEnum.Nothing;

            // Transform all selected items first
            if (this.ImportedLibraries.CAEXObjectCollection.Any(l => l.Transform))
            {
                // The source is reached through the first item; if that yields no document the
                // method returns early, importing nothing and skipping the base OK handling.
                CAEXDocument s = this.ImportedLibraries.CAEXObjectCollection.First().Caex.CAEXDocument();
                if (s == null)
                    return;

                foreach (CAEXObject lib in MainViewModel.TransformationService.TransformTo(s, this.TargetDocument.Schema).CAEXFile)
                {
                    // Matching needs both the name and the XML element local name because
                    // libraries of different kinds, such as a RoleClassLib and a
                    // SystemUnitClassLib, may share a name.
                    CAEXObjectSelectionViewModel m = this.ImportedLibraries.CAEXObjectCollection.FirstOrDefault(l => l.Name == lib.Name && l.Caex.Node.Name.LocalName == lib.Node.Name.LocalName);
                    if (m != null)
                    {
                        m.Caex = lib;
                        m.IsTransformed = true;
                    }
                }
            }

            // A selected item that needs schema transformation but was not transformed is left
            // out, so no item is imported in a schema that still needs converting.
            List<CAEXObjectSelectionViewModel> selected = this.ImportedLibraries.CAEXObjectCollection.Where(l => l.IsSelected && (!l.NeedsSchemaTransformation || l.IsTransformed)).ToList();
            foreach (CAEXObjectSelectionViewModel o in selected.Where(l => l.Caex is AttributeTypeLibType))
            {
                CAEXObject lib = null;
                this.ImportedCategories |= ImportedCategoriesEnum.AtLib;
                // When replacing, the existing library is fetched before the import, while it is
                // the only one with that name in the target, and it is removed only after the new
                // one has been added.
                if (o.IsExisting && o.DeleteExisting)
                {
                    lib = this.TargetDocument.CAEXFile.AttributeTypeLib[o.Name];
                }

                this.TargetDocument.CAEXFile.ImportAttributeTypeLib((AttributeTypeLibType)o.Caex);

                // Null when nothing is being replaced, in which case nothing is removed.
                lib?.Remove(false);
            }

            foreach (CAEXObjectSelectionViewModel o in selected.Where(l => l.Caex is InterfaceClassLibType))
            {
                CAEXObject lib = null;
                this.ImportedCategories |= ImportedCategoriesEnum.IcLib;
                if (o.IsExisting && o.DeleteExisting)
                {
                    lib = this.TargetDocument.CAEXFile.InterfaceClassLib[o.Name];
                }

                this.TargetDocument.CAEXFile.ImportInterfaceClassLib((InterfaceClassLibType)o.Caex);

                lib?.Remove(false);
            }

            foreach (CAEXObjectSelectionViewModel o in selected.Where(l => l.Caex is RoleClassLibType))
            {
                CAEXObject lib = null;
                this.ImportedCategories |= ImportedCategoriesEnum.RcLib;
                if (o.IsExisting && o.DeleteExisting)
                {
                    lib = this.TargetDocument.CAEXFile.RoleClassLib[o.Name];
                }

                this.TargetDocument.CAEXFile.ImportRoleClassLib((RoleClassLibType)o.Caex);

                lib?.Remove(false);
            }

            foreach (CAEXObjectSelectionViewModel o in selected.Where(l => l.Caex is SystemUnitClassLibType))
            {
                CAEXObject lib = null;
                this.ImportedCategories |= ImportedCategoriesEnum.SucLib;
                if (o.IsExisting && o.DeleteExisting)
                {
                    lib = this.TargetDocument.CAEXFile.SystemUnitClassLib[o.Name];
                }

                this.TargetDocument.CAEXFile.ImportSystemUnitClassLib((SystemUnitClassLibType)o.Caex);

                lib?.Remove(false);
            }

            // Same replace pattern as the library loops above, applied to instance hierarchies
            // last.
            foreach (CAEXObjectSelectionViewModel o in selected.Where(l => l.Caex is InstanceHierarchyType))
            {
                CAEXObject lib = null;
                this.ImportedCategories |= ImportedCategoriesEnum.IH;
                if (o.IsExisting && o.DeleteExisting)
                {
                    lib = this.TargetDocument.CAEXFile.InstanceHierarchy[o.Name];
                }

                this.TargetDocument.CAEXFile.ImportInstanceHierarchy((InstanceHierarchyType)o.Caex);

                lib?.Remove(false);
            }

            // The base handling runs only after every import and removal has finished.
            base.OkCommandExecute(parameter);
        }

        /// <summary>
        /// Adds one selection item for each role class, interface class and system unit class
        /// library, each instance hierarchy and each attribute type library of the source, in that
        /// order; the Name sort added by the constructors sets the displayed order. Each item
        /// records whether the target holds an element of the same kind and name and, if so, that
        /// element's Version.
        /// </summary>
        private void PopulateCollection(CAEXDocument targetDocument)
        {
            foreach (RoleClassLibType x in this.SourceDocument.CAEXFile.RoleClassLib)
            {
                // A missing Version is shown as "1.0.0". IsExisting compares names only within the
                // same kind, so a same-named element of another kind does not count.
                CAEXObjectSelectionViewModel m = new CAEXObjectSelectionViewModel(x)
                {
                    Category       = "RoleClass - Libraries",
                    SourceFileName = Path.GetFileName(this.SourceFilePath),
                    IsExisting     = this.TargetDocument.CAEXFile.RoleClassLib[x.Name] != null,
                    Version        = x.Version ?? "1.0.0"
                };

                if (m.IsExisting)
                {
                    // Unlike Version, the existing version gets no default and stays null when the
                    // target element has none.
                    m.ExistingVersion = this.TargetDocument.CAEXFile.RoleClassLib[x.Name]?.Version;
                }

                this.ImportedLibraries.AddCaexItem(m);
            }

            foreach (InterfaceClassLibType x in this.SourceDocument.CAEXFile.InterfaceClassLib)
            {
                CAEXObjectSelectionViewModel m = new CAEXObjectSelectionViewModel(x)
                {
                    Category       = "InterfaceClass - Libraries",
                    SourceFileName = Path.GetFileName(this.SourceFilePath),
                    IsExisting     = this.TargetDocument.CAEXFile.InterfaceClassLib[x.Name] != null,
                    Version        = x.Version ?? "1.0.0"
                };

                if (m.IsExisting)
                {
                    m.ExistingVersion = this.TargetDocument.CAEXFile.InterfaceClassLib[x.Name]?.Version;
                }

                this.ImportedLibraries.AddCaexItem(m);
            }

            foreach (SystemUnitClassLibType x in this.SourceDocument.CAEXFile.SystemUnitClassLib)
            {
                CAEXObjectSelectionViewModel m = new CAEXObjectSelectionViewModel(x)
                {
                    Category       = "SystemUnitClass - Libraries",
                    SourceFileName = Path.GetFileName(this.SourceFilePath),
                    IsExisting     = this.TargetDocument.CAEXFile.SystemUnitClassLib[x.Name] != null,
                    Version        = x.Version ?? "1.0.0"
                };

                if (m.IsExisting)
                {
                    m.ExistingVersion = this.TargetDocument.CAEXFile.SystemUnitClassLib[x.Name]?.Version;
                }

                this.ImportedLibraries.AddCaexItem(m);
            }

            foreach (InstanceHierarchyType x in this.SourceDocument.CAEXFile.InstanceHierarchy)
            {
                CAEXObjectSelectionViewModel m = new CAEXObjectSelectionViewModel(x)
                {
                    Category       = "Instance - Hierarchy",
                    SourceFileName = Path.GetFileName(this.SourceFilePath),
                    IsExisting     = this.TargetDocument.CAEXFile.InstanceHierarchy[x.Name] != null,
                    Version        = x.Version ?? "1.0.0"
                };

                if (m.IsExisting)
                {
                    m.ExistingVersion = this.TargetDocument.CAEXFile.InstanceHierarchy[x.Name]?.Version;
                }

                this.ImportedLibraries.AddCaexItem(m);
            }

            foreach (AttributeTypeLibType x in this.SourceDocument.CAEXFile.AttributeTypeLib)
            {
                CAEXObjectSelectionViewModel m = new CAEXObjectSelectionViewModel(x)
                {
                    Category       = "Attribute - Libraries",
                    SourceFileName = Path.GetFileName(this.SourceFilePath),
                    IsExisting     = this.TargetDocument.CAEXFile.AttributeTypeLib[x.Name] != null,
                    Version        = x.Version ?? "1.0.0"
                };

                if (m.IsExisting)
                {
                    m.ExistingVersion = this.TargetDocument.CAEXFile.AttributeTypeLib[x.Name]?.Version;
                }

                this.ImportedLibraries.AddCaexItem(m);
            }

            // Dependencies are filled only when the source declares at least one external
            // reference.
            if (!this.SourceDocument.CAEXFile.ExternalReference.Exists || !this.SourceDocument.CAEXFile.ExternalReference.Any())
                return;

            // Every item receives the full list of the source's external references, not only
            // those it uses; each entry keeps the reference, its Path and the target document.
            foreach (CAEXObjectSelectionViewModel o in this.ImportedLibraries.CAEXObjectCollection)
            {
                o.HasDependencies = true;
                o.Dependencies = new ObservableCollection<ExternalReferenceImportModel>();
                foreach (ExternalReferenceType er in this.SourceDocument.CAEXFile.ExternalReference)
                {
                    o.Dependencies.Add(new ExternalReferenceImportModel()
                    {
                        TargetDocument     = targetDocument,
                        ExternalReference = er,
                        Reference         = er.Path
                    });
                }
            }
        }

        /// <summary>
        /// Flag values combined with bitwise OR into ImportedCategories; Nothing is the empty
        /// combination.
        /// </summary>
        [Flags]
        public enum ImportedCategoriesEnum
        {
            Nothing = 0,
            SucLib  = 1,
            RcLib   = 2,
            IcLib   = 4,
            AtLib   = 22,
            IH      = 8
        }
    }
}
