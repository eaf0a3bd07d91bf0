/*
 * Repairs a library whose name breaks the naming convention by letting the user build a new name
 * from a prefix, a domain, the library type and, for extension libraries, an extension.
 * RepairCommandExecute fills an EditLibNameViewModel from the document identification, the library
 * server configuration and the library itself, then opens a modal EditValueDialog bound to it. The
 * view model checks each part as it is edited, builds the combined name and tests it against names
 * already in the document. When the dialog closes with OK, the library is renamed inside a
 * transaction and the issue is marked verified.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.LibraryServer;
using Aml.Editor.Views.Dialogs;
using Aml.Engine.CAEX;
using DialogResult = System.Windows.Forms.DialogResult;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;

namespace Aml.Editor.ViewModels.Publication.Conformance.Repair
{
    public class LibraryNamingIssue : ReviewIssue
    {
        private DocumentIdentification _documentIdent;
        /// <summary>
        /// The extension string goes to the view model, which strips the word Extension from it;
        /// documentIdent supplies both the default domain and the domain check.
        /// </summary>
        public LibraryNamingIssue(CAEXBasicObject caexObject, DocumentIdentification documentIdent,string extension)
        {
            ExtensionName = extension;
            CAEXObject = caexObject;
            _documentIdent = documentIdent;
        }

        protected override void RepairCommandExecute(object parameter)
        {
            Result = DialogResult.None;
            // The issue object must be a CAEXObject; otherwise lib is null and the name accesses
            // below throw.
            var lib = CAEXObject as CAEXObject;

            var edit = new EditLibNameViewModel(ExtensionName, _documentIdent);
            edit.Value = _documentIdent.Domain;
            // With no domain in the document identification, the library's current name becomes
            // the starting domain, passed through TrimEnd with the tag name when it ends with that
            // tag name.
            if (string.IsNullOrEmpty(edit.Value))
            {
                edit.Value = lib.Name.EndsWith(lib.TagName) ? CAEX_CLASSModel_TagNames.TrimEnd(lib.Name, lib.TagName) : lib.Name;
            }
            // OriginalName keeps the starting value so ResetValueCommand can toggle back to it.
            edit.OriginalName = edit.Value;
            edit.Library = lib;
            // The Prefix setter ignores a producer that starts with a non-letter, so Prefix then
            // stays null.
            edit.Prefix = AMLLibraryServerConfiguration.ReadOnlyServer.Producer;
            edit.Type = CAEXObject.TagName;

            var d = new EditValueDialog(edit);

            // Open dialog
            d.Closed += (o, e) =>
            {
                // Closing without OK leaves the library untouched and the issue open.
                if ((edit.Result == DialogResult.OK))
                {
                    MainViewModel.BeginTransaction("Name of " + lib.Name + " changed");
                    // The rename sits between BeginTransaction and EndTransaction so it forms one
                    // named transaction.
                    lib.Name = edit.CombinedName;
                    MainViewModel.EndTransaction();
                    ReviewResult = ReviewResultEnum.Verified;
                    HasRepairMethod = false;
                    Description = "Name changed to " + lib.Name;
                }
                edit = null;
            };
            d.ShowDialog();
        }

        public override string RepairTip => "Edit a name that corresponds to the library modeling conventions.";

        public string ExtensionName { get;  }
        public class EditLibNameViewModel : EditValueViewModel
        {
            private string _prefix;
            private RelayCommand<object> _resetExtensionCommand;
            private RelayCommand<object> _resetValueCommand;
            private const char Separator = '_';
            private DocumentIdentification _documentIdent;

            public EditLibNameViewModel(string extension, DocumentIdentification documentIdent)
            {
                _documentIdent = documentIdent;
                // extension must not be null, since Replace is called on it; for example
                // GripperExtension gives the suffix Gripper.
                ExtensionSuffix = extension.Replace("Extension","");
                Extension = ExtensionSuffix;
                Label = "Library Name";
                Title = "Edit Library Name";
                // Extension is assigned first because IsExtension reads it to choose the format
                // hint stored in Error.
                Error = IsExtension
                    ? "An extension library name format is defined as '<Prefix>_<Domain>_<Type>_<Extension>'"
                    : "A library name format is defined as '<Prefix>_<Domain>_<Type>'";
            }

            public bool IsExtension => !string.IsNullOrEmpty(Extension);

            public override bool IsLibName => true;
            

            public string Type { get; set; }

            public bool IsAML
            {
                get
                {
                    return !string.IsNullOrEmpty(AMLLibraryServerConfiguration.ReadOnlyServer.Producer);
                }
            }

            public string Prefix
            {
                get => _prefix;
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // A value whose first character is not a letter is dropped and the old
                        // prefix kept; otherwise the first letter is upper-cased, so abc becomes
                        // Abc.
                        if (!Char.IsLetter(value[0])) return;
                        char c = char.ToUpper(value[0]);
                        value = c + value.Remove(0, 1);
                    }
                    Set(ref _prefix, value);
                }
            }
            public ICommand ResetExtensionCommand
            {
                get
                {
                    return _resetExtensionCommand ??= new RelayCommand<object>(
                     x => ResetExtensionCommandExecute(x),
                     (x) => true);
                }
            }
            public ICommand ResetValueCommand
            {
                get
                {
                    return _resetValueCommand ??= new RelayCommand<object>(
                     x => ResetValueCommandExecute(x),
                     (x) => ResetValueCommandCanExecute(x));
                }
            }

            private void ResetValueCommandExecute(object parameter)
            {
                // Toggles: while the domain still equals the original value it switches to the
                // server's domain, otherwise it goes back to the original.
                Value = Value == OriginalName ? AMLLibraryServerConfiguration.ReadOnlyServer.Domain : OriginalName;
            }
            private void ResetExtensionCommandExecute(object parameter)
            {
                Extension = ExtensionSuffix;
            }

            internal string OriginalName { get; set; }

            private bool ResetValueCommandCanExecute(object parameter)
            {
                // Reset is offered only when the server configuration has a domain to switch to.
                return !string.IsNullOrEmpty(AMLLibraryServerConfiguration.ReadOnlyServer.Domain);
            }
            public override string this[string columnName]
            {
                get
                {
                    // Prefix is checked with ValidateValue, which leaves its failure message in
                    // Error; a passing prefix clears Error.
                    if (columnName == "Prefix")
                    {
                        if (ValidateValue(Prefix))
                        {
                            Error = null;
                            return null;
                        }
                        return Error;
                    }

                    if (columnName == "Extension")
                    {
                        // CombinedName appends the word Extension itself, so the entry must end
                        // with the original suffix and must not contain that word; with suffix
                        // Gripper, SoftGripper passes.
                        if (!Extension.EndsWith(ExtensionSuffix))
                        {
                            return "The extension name must end with " + ExtensionSuffix;
                        }

                        if (Extension.Contains("Extension"))
                        {
                            return "The extension should no contain the word Extension";
                        }
                        return null;
                    }
                    
                    if (columnName == "Value")
                    {
                        // Domain validity is decided by the document identification; other columns
                        // fall through to the base indexer.
                        if (!_documentIdent.IsValidDomainName(Value))
                        {
                            return "A domain or subdomain is required";
                        }
                        Error = "";
                        return "";
                    }
                    Error = "";
                    return base[columnName];
                }
            }

            public override string Value
            {
                // Enforce that subdomain starts with a capital letter
                get => base.Value;
                set
                {
                    if (!string.IsNullOrEmpty(value))
                    {
                        // As with Prefix, a value starting with a non-letter is ignored and the
                        // previous domain is kept.
                        if (!Char.IsLetter(value[0])) return;
                        char c = char.ToUpper(value[0]);
                        value = c + value.Remove(0, 1);
                    }
                    base.Value = value;
                }
            }
            /// <summary>
            /// Example: Prefix P, Value Robot, Type RoleClassLib and Extension Gripper give
            /// P_Robot_RoleClassLib_GripperExtension; with an empty Extension the result is
            /// P_Robot_RoleClassLib.
            /// </summary>
            internal string CombinedName => string.IsNullOrEmpty(Extension)
                ? $"{Prefix}{Separator}{Value}{Separator}{Type}"
                : $"{Prefix}{Separator}{Value}{Separator}{Type}{Separator}{Extension}Extension";

            public CAEXObject Library { get; internal set; }
            public string ExtensionSuffix { get; }

            private string _extension;
            public string Extension { 
                get => _extension; 
                set => Set(ref _extension, value); 
            }

            protected override bool ValidateValue(string value)
            {
                // Checks run in order; the first failure sets Error and returns false.
                if (string.IsNullOrWhiteSpace(value))
                {
                    Error = "The input must not be empty or contain only whitespace characters.";
                    return false;
                }

                if (!NameValidation.HasNameValidCharacters(value))
                {
                    Error =
                        "Prefix, domain and type may only contain the letters" +
                        "[a - z], " +
                        "[A - Z], [-," + '.' + "] as well as [0 - 9], no spaces.";
                    return false;
                }

                // Uniqueness is tested on CombinedName rather than on the value argument, so it
                // reflects all current parts; Library must be set before this runs.
                if (!IsUniqueName())
                {
                    Error = "All library names must be unique.";
                    return false;
                }

                if (value.Contains("InterfaceClassLib") ||
                    value.Contains("RoleClassLib") ||
                    value.Contains("AttributeTypeLib") ||
                    value.Contains("SystemUnitClassLib"))
                {
                    Error = "A name must not contain a type designation.";
                    return false;
                }

                Error = null;
                return true;
            }

            private bool IsUniqueName()
            {
                // A library not attached to a document cannot collide, so it counts as unique.
                if (Library.CAEXDocument == null) return true;
                var names = Library.CAEXDocument.CAEXFile.Select(x => x.Name).ToHashSet();
                return !names.Contains(CombinedName);
            }

            protected override bool OkCommandCanExecute(object parameter)
            {
                // OK also requires the prefix to pass ValidateValue, which includes the uniqueness
                // test of the combined name.
                return (base.OkCommandCanExecute(parameter)) && ValidateValue(Prefix);
            }
        }
    }
}
