/*
 * Repairs missing source document information, with the issue itself acting as the dialog's view
 * model. The constructor fills origin name, version, vendor and vendor URL from the document
 * identification, while the origin ID starts empty and can be generated with CreateIDCommand.
 * IDataErrorInfo reports per-field messages to the bound dialog, and OK stays disabled until every
 * field is filled and the version parses strictly. OK writes the values as meta information on the
 * CAEX file, removes the editor's own meta information and marks the issue verified.
 */
using System;
using System.ComponentModel;
using System.IO.Packaging;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using System.Xml;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.AmlObjects;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;
using Microsoft.Win32.SafeHandles;
using DialogResult = System.Windows.Forms.DialogResult;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class SourceDocumentInformationIssue : ReviewIssue, IDataErrorInfo
    {
        private CAEXDocument _document;
        private AMLFileContentType _documentType;
        private string _originID;
        private string _originName;
        private string _originVersion;
        private string _originVendor;
        private string _originVendorURL;
        private string _warning;
        private RelayCommand<object> _createIDCommand;

        public SourceDocumentInformationIssue(CAEXDocument document, DocumentTypeViewModel documentType)
        {
            _document = document;
            // The ID output of ProvideSourceDocumentInformation is discarded, so OriginID starts
            // empty.
            _documentType = documentType.ContentType;
            documentType.DocumentIdentification.ProvideSourceDocumentInformation(document, _documentType,
                out var originName, out var originVersion, out var originVendor, out _,
                out var originURL);
            OriginName = originName;
            OriginVersion = originVersion;
            OriginVendor = originVendor;
            OriginVendorURL = originURL;

        }

        public string OriginID
        {
            get => _originID;
            set => Set(ref _originID, value);
        }

        public string OriginName
        {
            get => _originName;
            set => Set(ref _originName, value);
        }

        public string OriginVersion
        {
            get => _originVersion;
            set => Set(ref _originVersion, value);
        }

        public string OriginVendor
        {
            get => _originVendor;
            set => Set(ref _originVendor, value);
        }

        public string OriginVendorURL
        {
            get => _originVendorURL;
            set => Set(ref _originVendorURL, value); 
        }

        public string Warning
        {
            get => _warning;
            set => Set(ref _warning, value);
        }

        protected override void OkCommandExecute(object parameter)
        {
            // The AMLFile is built on the open document's CAEXFile node.
            var file = new AMLFile(_document.CAEXFile.Node);
            // OriginVersion fills both version parameters; the timestamp is local time in XML
            // format without an offset, and the last two arguments are empty.
            file.SetMetaInformation(OriginName, OriginID, OriginVendor, OriginVendorURL, OriginVersion, OriginVersion,XmlConvert.ToString(DateTime.Now, XmlDateTimeSerializationMode.Unspecified),"","");
            // Remove AML Editor Meta-Information (obsolete)
            MetaDataInformationViewModel.DeleteAmlEditorMetaInformation(_document.CAEXFile);

            ReviewResult = ReviewResultEnum.Verified;
            HasRepairMethod = false;
            Description = "DocumentInformation added";
            // The base implementation runs last, after the document has been updated.
            base.OkCommandExecute(parameter);
        }

        public ICommand CreateIDCommand
        {
            get
            {
                return _createIDCommand ??= new RelayCommand<object>(
                    x => CreateIDCommandExecute(x),
                    (x) => CreateIDCommandCanExecute(x)); 
            }
        }

        private void CreateIDCommandExecute(object obj)
        {
            // The D format gives 32 hex digits separated by hyphens.
            OriginID = Guid.NewGuid().ToString("D");
        }

        private bool CreateIDCommandCanExecute(object obj)
        {
            return true;
        }

        protected override bool OkCommandCanExecute(object parameter)
        {
            return IsValid();
        }

        private bool IsValid()
        {
            // OK requires every field to be non-empty and the version to be accepted by
            // TryParseStrict.
            return !string.IsNullOrEmpty(OriginVendorURL) &&
                   !string.IsNullOrEmpty(OriginVendor) &&
                   !string.IsNullOrEmpty(OriginVersion) &&
                   SemanticVersion.TryParseStrict(OriginVersion, out _) &&
                   !string.IsNullOrEmpty(OriginID) &&
                   !string.IsNullOrEmpty(OriginName);
        }

        protected override void RepairCommandExecute(object parameter)
        {
            // Warning and Result are cleared so a reopened dialog starts fresh; the dialog binds
            // to this issue object.
            Warning = "";
            this.Result = System.Windows.Forms.DialogResult.None;
            var d = new SelfdentDialog(this);
            d.ShowDialog();
        }

        public override string RepairTip => "Edit Document Identification (SourceDocumentInformation).";

        #region IDataErrorInfo
        /// <summary>
        /// No object-level error; messages come per column from the indexer.
        /// </summary>
        public string Error => null;
        public string this[string columnName]
        {
            get
            {
                if (columnName == "OriginVersion")
                {
                    // This message uses TryParse, separate from the TryParseStrict test that gates
                    // OK.
                    if (string.IsNullOrWhiteSpace(OriginVersion) || !SemanticVersion.TryParse(OriginVersion, out var _))
                    {
                        return "Version must have the MAJOR.MINOR.PATCH format. Pre-release extensions are allowed.";
                    }
                }
                if (columnName == "OriginID")
                {
                    if (string.IsNullOrWhiteSpace(OriginID))
                    {
                        return "OriginID should not be empty";
                    }
                }
                if (columnName == "OriginName")
                {
                    if (string.IsNullOrWhiteSpace(OriginName))
                    {
                        return "OriginName should not be empty";
                    }
                }
                if (columnName == "OriginVendor")
                {
                    if (string.IsNullOrWhiteSpace(OriginVendor))
                    {
                        return "OriginVendor should not be empty";
                    }
                }
                if (columnName == "OriginVendorURL")
                {
                    if (string.IsNullOrWhiteSpace(OriginVendorURL))
                    {
                        return "OriginVendorURL should not be empty";
                    }
                }
                return null;
            }
        }
        #endregion
    }
}
