/*
 * Builds a preview of a CAEX document: one tree view model per library kind, the external
 * references, and text summaries of each library. The constructor needs a non-null document, since
 * every tree and every Has property reads _document.CAEXFile. It builds five trees from the CAEX
 * file node with MainViewModel.LibTemplate for each library tag, wraps the external references,
 * fills the description strings, then starts expanding four of the trees in the background.
 */
using Aml.Editor.MVVMBase;
using Aml.Toolkit.ViewModel;
using Aml.Engine.CAEX;
using System.ComponentModel;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace Aml.Editor.ViewModels
{
    public class AMLLibraryPreviewModel : ViewModelBase
    {
        #region Members
        private CAEXDocument _document;
        #endregion

        #region Properties
        public string RoleClassDescription { get; set; }
        public string InterfaceClassDescription { get; set; }
        public string SystemUnitClassDescription { get; set; }
        public string AttributeTypeDescription { get; set; }
        public string InstanceHierarchyDescription { get; set; }

        public AMLTreeViewModel InterfaceClassLibraries { get; set; }
        public AMLTreeViewModel RoleClassLibraries { get; set; }
        public AMLTreeViewModel SystemUnitClassLibraries { get; set; }
        public AMLTreeViewModel AttributeTypeLibraries { get; set; }
        /// <summary>
        /// Stays null when the document has no external references; HasExternalReferences tells
        /// which case applies.
        /// </summary>
        public List<ExternalReferenceViewModel> ExternalReferences { get; set; }
        public AMLTreeViewModel InstanceHierarchies { get; set; }

        /// <summary>
        /// Each Has property is evaluated against the document at every read.
        /// </summary>
        public bool HasAttributeTypes => _document.CAEXFile.AttributeTypeLib.Any();
        public bool HasInterfaceClasses => _document.CAEXFile.InterfaceClassLib.Any();
        public bool HasRoleClasses => _document.CAEXFile.RoleClassLib.Any();
        public bool HasExternalReferences => _document.CAEXFile.ExternalReference.Any();
        public bool HasSystemUnitClasses => _document.CAEXFile.SystemUnitClassLib.Any();
        public bool HasInstanceHierarchies => _document.CAEXFile.InstanceHierarchy.Any();

        public string Name { get; set; }
        #endregion

        #region Constructor
        public AMLLibraryPreviewModel(string name, CAEXDocument document)
        {
            this.Name = name;
            this._document = document;

            // All trees share the CAEX file node as root; the template picks which library kind
            // each one shows.
            InterfaceClassLibraries = new AMLTreeViewModel(_document.CAEXFile.Node, MainViewModel.LibTemplate("InterfaceClassLib"));
            SystemUnitClassLibraries = new AMLTreeViewModel(_document.CAEXFile.Node, MainViewModel.LibTemplate("SystemUnitClassLib"));
            RoleClassLibraries = new AMLTreeViewModel(_document.CAEXFile.Node, MainViewModel.LibTemplate("RoleClassLib"));
            AttributeTypeLibraries = new AMLTreeViewModel(_document.CAEXFile.Node, MainViewModel.LibTemplate("AttributeTypeLib"));
            InstanceHierarchies = new AMLTreeViewModel(_document.CAEXFile.Node, MainViewModel.LibTemplate("InstanceHierarchy"));

            if (_document.CAEXFile.ExternalReference.Any())
                ExternalReferences = new List<ExternalReferenceViewModel>(_document.CAEXFile.ExternalReference.Select(e => new ExternalReferenceViewModel(e)));

            LoadDescriptions();
            ExpandLibraries();
        }
        #endregion

        #region Methods

        /// <summary>
        /// Expansion runs on a BackgroundWorker thread and the constructor does not wait for it;
        /// the instance hierarchy tree is not expanded.
        /// </summary>
        private void ExpandLibraries()
        {
            using (var bw = new BackgroundWorker())
            {
                bw.DoWork += (o, e) =>
            {
                RoleClassLibraries.ExpandAllCommand.Execute(this);
                InterfaceClassLibraries.ExpandAllCommand.Execute(this);
                SystemUnitClassLibraries.ExpandAllCommand.Execute(this);
                AttributeTypeLibraries.ExpandAllCommand.Execute(this);
            };
                bw.RunWorkerAsync();
            }

        }

        private void LoadDescriptions()
        {
            // Each library adds "Name, Version X, Description" and a blank line, e.g. "Lib,
            // Version 1.0, Roles"; an empty sequence gives an empty string.
            string LoadLibrariesDescription(IEnumerable<CAEXObject> libraries)
            {
                StringBuilder description = new StringBuilder();
                foreach (var lib in libraries)
                {
                    description.AppendLine($"{lib.Name}, Version {lib.Version}, {lib.Description}");
                    description.AppendLine();
                }
                return description.ToString();
            }
            // Plain auto properties, filled once in the constructor, so no change notification is
            // raised for them.
            this.RoleClassDescription = LoadLibrariesDescription(_document.RoleClassLib);
            this.InterfaceClassDescription = LoadLibrariesDescription(_document.InterfaceClassLib);
            this.SystemUnitClassDescription = LoadLibrariesDescription(_document.SystemUnitClassLib);
            this.AttributeTypeDescription = LoadLibrariesDescription(_document.AttributeTypeLib);
            this.InstanceHierarchyDescription = LoadLibrariesDescription(_document.InstanceHierarchy);
        }
        #endregion
    }
}
