/*
 * Builds a preview of a CAEX document for display. The constructor creates five tree view models
 * over the same CAEXFile node, one per library kind, each with its own library template. It also
 * creates an external reference list only when the file has any. Next it builds a text summary for
 * each library kind and starts expanding four of the trees on a background worker. The Has
 * properties query the stored document each time they are read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;
using Aml.Engine.Xml.Extensions;
using Aml.Toolkit;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels.TreeViewModels
{
    public class AMLLibraryPreviewModel : ViewModelBase
    {
        /// <summary>
        /// The icons of the preview's tabs, one for each library kind and one for the external
        /// references.
        /// </summary>
        public static AMLIcon ExternalsIcon { get; } = new("ExternalReference");
        public static AMLIcon InstanceHierarchyIcon { get; } = new("InstanceHierarchy");
        public static AMLIcon AttributeTypesIcon { get; } = new("AttributeTypeLib");
        public static AMLIcon InterfaceClassesIcon { get; } = new("InterfaceClassLib");
        public static AMLIcon RoleClassesIcon { get; } = new("RoleClassLib");
        public static AMLIcon SystemUnitClassesIcon { get; } = new("SystemUnitClassLib");


        /// <summary>
        /// Kept so the Has properties can query the document after construction.
        /// </summary>
        private CAEXDocument _document;

        public AMLLibraryPreviewModel(String fileName, CAEXDocument document)
        {
            this.Name = fileName;
            this._document = document;
            // Every tree gets the same root node; the template from MainViewModel.LibTemplate
            // decides which library kind it shows.
            this.InterfaceClassLibraries = new AMLTreeViewModel(_document.CAEXFile.Node,
                MainViewModel.LibTemplate("InterfaceClassLib"));
            this.SystemUnitClassLibraries = new AMLTreeViewModel(_document.CAEXFile.Node,
                MainViewModel.LibTemplate("SystemUnitClassLib"));
            this.RoleClassLibraries = new AMLTreeViewModel(_document.CAEXFile.Node,
                MainViewModel.LibTemplate("RoleClassLib"));
            this.AttributeTypeLibraries = new AMLTreeViewModel(_document.CAEXFile.Node,
                MainViewModel.LibTemplate("AttributeTypeLib"));
            this.InstanceHierarchies = new AMLTreeViewModel(_document.CAEXFile.Node,
                MainViewModel.LibTemplate("InstanceHierarchy"));
            // ExternalReferences stays null when the file has none, so readers should check
            // HasExternalReferences first.
            if (_document.CAEXFile.ExternalReference.Any())
                this.ExternalReferences =
                    new List<ExternalReferenceViewModel>(
                        _document.CAEXFile.ExternalReference.Select(e => new ExternalReferenceViewModel(e)));
            LoadDescriptions();
            ExpandLibraries();
        }

        private void ExpandLibraries()
        {
            //Run this asynchronously because Expand all may take some time
            using (BackgroundWorker BW = new BackgroundWorker())
            {
                // The four ExpandAll calls run on the worker thread one after another; the
                // instance hierarchy tree is not expanded here.
                BW.DoWork += (o, e) =>
                {
                    RoleClassLibraries.ExpandAllCommand.Execute(this);
                    InterfaceClassLibraries.ExpandAllCommand.Execute(this);
                    SystemUnitClassLibraries.ExpandAllCommand.Execute(this);
                    AttributeTypeLibraries.ExpandAllCommand.Execute(this);
                };

                BW.RunWorkerAsync();
            }
        }

        private void LoadDescriptions()
        {
            // Each library adds a line "Name, Version V, Description" and then a blank line; for
            // example, a library "Roles" with version "1.0" and description "Base" adds "Roles,
            // Version 1.0, Base". An empty sequence returns an empty string.
            string LoadLibrariesDescription(IEnumerable<CAEXObject> libraries)
            {
                var sb = new StringBuilder();
                foreach (var lib in libraries)
                {
                    sb.AppendLine($"{lib.Name}, Version {lib.Version}, {lib.Description}");
                    sb.AppendLine();
                }

                return sb.ToString();
            }

            // The descriptions are computed once in the constructor and are plain auto-properties,
            // so later document changes do not update them.
            RoleClassDescription = LoadLibrariesDescription(_document.RoleClassLib);
            InterfaceClassDescription = LoadLibrariesDescription(_document.InterfaceClassLib);
            SystemUnitClassDescription = LoadLibrariesDescription(_document.SystemUnitClassLib);
            AttributeTypeDescription = LoadLibrariesDescription(_document.AttributeTypeLib);
            InstanceHierarchyDescription = LoadLibrariesDescription(_document.InstanceHierarchy);
        }

        /// <summary>
        /// Holds the file name passed to the constructor.
        /// </summary>
        public string Name { get; set; }

        public string RoleClassDescription { get; set; }

        public string InterfaceClassDescription { get; set; }

        public string SystemUnitClassDescription { get; set; }

        public string AttributeTypeDescription { get; set; }

        public string InstanceHierarchyDescription { get; set; }

        public AMLTreeViewModel InterfaceClassLibraries { get; set; }

        public AMLTreeViewModel RoleClassLibraries { get; set; }

        public AMLTreeViewModel SystemUnitClassLibraries { get; set; }

        public AMLTreeViewModel AttributeTypeLibraries { get; set; }

        public List<ExternalReferenceViewModel> ExternalReferences { get; set; }

        public AMLTreeViewModel InstanceHierarchies { get; set; }


        /// <summary>
        /// Each of these properties is evaluated on every read rather than cached.
        /// </summary>
        public bool HasAttributeTypes => _document.CAEXFile.AttributeTypeLib.Any();
        public bool HasInterfaceClasses => _document.CAEXFile.InterfaceClassLib.Any();
        public bool HasRoleClasses => _document.CAEXFile.RoleClassLib.Any();
        public bool HasExternalReferences => _document.CAEXFile.ExternalReference.Any();
        public bool HasSystemUnitClasses => _document.CAEXFile.SystemUnitClassLib.Any();
        public bool HasInstanceHierarchies => _document.CAEXFile.InstanceHierarchy.Any();
    }
}
