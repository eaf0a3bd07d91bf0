/*
 * Backs dialogs that choose a new semantic version, AutomationML edition and optional extension
 * name, either for one CAEX object or for a whole document. VersionEditViewModel holds the old and
 * proposed values, proposes the next patch number, and validates the proposal through
 * IDataErrorInfo and the OK command. VersionSelectionViewModel applies the same rules to the
 * document's file-name metadata (AMLFileMetaModel). It also pushes each change of edition,
 * increment or extension down to one VersionInfoViewModel per library. Setters also raise change
 * events for computed properties that depend on them, such as FileName, NewVersion and
 * ChangeClassVersion.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using Aml.Editor.MVVMBase;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.ViewModels.Publication.Conformance;
using Aml.Editor.ViewModels.Publication.Conformance.Repair;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;
using Aml.Editor.Xaml;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Resources.Files;
using Aml.Engine.Services;
using Aml.Engine.Services.Model;

namespace Aml.Editor.ViewModels.Dialogs
{
    public class VersionEditViewModel : EditValueViewModel, IDataErrorInfo
    {
        /// <summary>
        /// File-name metadata kept in step with version, edition and extension edits. Only
        /// VersionSelectionViewModel assigns it, so the base class guards every write against null.
        /// </summary>
        protected AMLFileMetaModel _fileModel;

        private string _extensionText;
        private bool _incrementMinor;
        private bool _incrementPatch;
        private bool _isDeltaExtension;
        private string _newVersion;

        /// <summary>
        /// Highest version among the object's already related new versions, or its own version.
        /// Only the CAEXObject constructor sets it, and when it is set IsHigherVersion compares
        /// against it instead of OldVersion.
        /// </summary>
        private SemanticVersion _highestNewVersion;

        private AMLEditionEnum _newEdition;

        /// <summary>
        /// An empty or missing Version counts as 1.0.0. The proposal is one patch above the highest
        /// related version: own 1.2.3 with new versions 1.2.5 and 1.3.0 gives 1.3.1, so it lies
        /// above versions that already exist.
        /// </summary>
        public VersionEditViewModel(CAEXObject caexObject) : this()
        {
            OldVersion = string.IsNullOrEmpty(caexObject.Version) ? "1.0.0" : caexObject.Version;

            OldEdition = AMLEditionEnumExtension.AMLEditionFromEditionString(caexObject.AutomationMLEdition());

            NewEdition = OldEdition;

            _highestNewVersion = HighestVersion(caexObject);

            var v = new SemanticVersion(_highestNewVersion.Version.Major, _highestNewVersion.Version.Minor,_highestNewVersion.Version.Build+1);

            NewVersion = v.ToNormalizedString();
        }

        /// <summary>
        /// Max orders by SemanticVersion comparison, passing 1.0.0 as the default for each new
        /// version. Without new versions, the object's own version is returned with the same
        /// default.
        /// </summary>
        private SemanticVersion HighestVersion(CAEXObject caex)
        {
            if (caex.HasNewVersion())
            {
                var nv = caex.NewVersions();
                var highest = nv.Max((v)=>v.SemanticVersion("1.0.0"));

                return highest;
            }
            return caex.SemanticVersion("1.0.0");
        }

        

        /// <summary>
        /// Editions below OldEdition are not stored, but the change event is still raised so a
        /// bound control re-reads and shows the kept edition. An accepted edition is written to the
        /// file metadata and copied to every library of a VersionSelectionViewModel.
        /// </summary>
        public AMLEditionEnum NewEdition
        {
            get => _newEdition;
            set
            {
                if (value >= OldEdition)
                {
                    Set(ref _newEdition, value);

                    if (null != _fileModel)
                    {
                        _fileModel.Edition = NewEdition.AMLEditionString();
                    }

                    // Libraries is iterated here without a null check, so the selection view model
                    // must assign Libraries before it first sets NewEdition, as its constructor
                    // does.
                    if (this is VersionSelectionViewModel vm)
                    {
                        foreach(var lib in vm.Libraries)
                        {
                            lib.NewEdition = NewEdition;
                        }
                    }

                    // An edition change alters the validity of NewVersion and the file name built
                    // from the metadata, so both are re-notified.
                    RaisePropertyChanged("NewVersion");
                    RaisePropertyChanged("FileName");
                }
                RaisePropertyChanged();
                RaisePropertyChanged("ChangeClassVersion");

            }
        }

        public AMLEditionEnum OldEdition { get; protected set; }

        /// <summary>
        /// Patch increment is on by default. This setter runs before any derived constructor
        /// assigns OldVersion, NewVersion or Libraries, which is why IncrementPatch checks
        /// Libraries for null.
        /// </summary>
        public VersionEditViewModel()
        {
            Label = "Edit Version";
            IncrementPatch = true;
        }

        /// <summary>
        /// Stores the text, mirrors it into the file metadata and notifies the properties that
        /// depend on it. Subclasses override it to decorate the text or to refresh library names.
        /// </summary>
        public virtual string ExtensionText
        {
            get
            {
                return this._extensionText;
            }

            set
            {
                this.Set(ref this._extensionText, value);
                if (_fileModel != null) _fileModel.Extension = value;
                this.RaisePropertyChanged("IsValidExtension");
                RaisePropertyChanged("FileName");
                RaisePropertyChanged("NewVersion");

            }
        }

        /// <summary>
        /// Null whenever there is no file metadata, as for single-object and library view models.
        /// </summary>
        public string FileName
        {
            get { return _fileModel?.FileNameFromParts; }
        }

        public bool IncrementMinor
        {
            get
            {
                return _incrementMinor;
            }

            set
            {
                // Set returns false when the value is unchanged, so assigning the same flag again
                // neither re-applies the increment nor reaches the libraries.
                if (!Set(ref _incrementMinor, value)) return;

                IncrementMinorVersion(IncrementMinor);

                if (this is VersionSelectionViewModel vm && vm.Libraries != null)
                {
                    foreach (var lib in vm.Libraries)
                    {
                        lib.IncrementMinorVersion(IncrementMinor);
                    }
                }
            }
        }

        /// <summary>
        /// Raises the minor number only while the proposal still has the old major and minor: old
        /// 1.2.3 with new 1.2.4 becomes 1.3.0, keeping the new version's special part. Passing
        /// false, a proposal on another minor or major, or either version failing to parse leaves
        /// NewVersion untouched.
        /// </summary>
        internal void IncrementMinorVersion(bool increment)
        {
            if (SemanticVersion.TryParseStrict(NewVersion, out SemanticVersion newVersion) &&
             SemanticVersion.TryParseStrict(OldVersion, out SemanticVersion oldSemVer))
            {
                if (newVersion.Version.Major != oldSemVer.Version.Major) return;

                if (increment && newVersion.Version.Minor == oldSemVer.Version.Minor)
                {
                    NewVersion = new SemanticVersion(oldSemVer.Version.Major, oldSemVer.Version.Minor +1, 0, newVersion.SpecialVersion).ToString();
                }

            }
        }

        /// <summary>
        /// Rebuilds the proposal as the old version plus one patch, so old 1.2.3 gives 1.2.4 even
        /// if the proposal was 1.3.0, which also undoes a minor bump. A proposal on another major
        /// is kept, and false changes nothing.
        /// </summary>
        internal void IncrementPatchVersion(bool increment)
        {
            if (SemanticVersion.TryParseStrict(NewVersion, out SemanticVersion newVersion) &&
              SemanticVersion.TryParseStrict(OldVersion, out SemanticVersion oldSemVer))
            {

                if (newVersion.Version.Major != oldSemVer.Version.Major) return;

                if (increment)
                {
                    NewVersion = new SemanticVersion(
                        oldSemVer.Version.Major, oldSemVer.Version.Minor, oldSemVer.Version.Build+1,
                        newVersion.SpecialVersion).ToString();
                }
            }
        }

        /// <summary>
        /// Same pattern as IncrementMinor: only a real change re-applies the patch rule, here and
        /// on every library.
        /// </summary>
        public bool IncrementPatch { get { return _incrementPatch; } set { if (!Set(ref _incrementPatch, value)) return;
                    IncrementPatchVersion(IncrementPatch);
                    if(this is VersionSelectionViewModel vm && vm.Libraries != null)
                    {
                        foreach (var lib in vm.Libraries)
                        {
                            lib.IncrementPatchVersion(IncrementPatch);
                        }
                    }
                }
        } 

        /// <summary>
        /// Delta extension and plain extension exclude each other, and turning off the last one
        /// clears ExtensionText. The field is assigned directly, so all notifications fire even
        /// when the value is unchanged.
        /// </summary>
        public virtual bool IsDeltaExtension
        {
            get => _isDeltaExtension;
            set
            {
                _isDeltaExtension = value;
                if (_isDeltaExtension) IsExtension = false;
                if (!IsAnyExtension)
                    ExtensionText = string.Empty;

                RaisePropertyChanged();
                RaisePropertyChanged("IsAnyExtension");
                RaisePropertyChanged("ChangeClassVersion");
                RaisePropertyChanged("IsValidExtension");
                RaisePropertyChanged("FileName");
                RaisePropertyChanged("NewVersion");


            }
        }
        /// <summary>
        /// Every assignment, including those from the increment helpers and from Value, is written
        /// into the file metadata so that FileName follows the version.
        /// </summary>
        public string NewVersion
        {
            get { return _newVersion; }
            set
            {
                Set(ref _newVersion, value);
                if(_fileModel != null)
                {
                    _fileModel.Version = _newVersion;
                    RaisePropertyChanged("FileName");
                }
            }
        }
        public string OldVersion { get; set; }
        /// <summary>
        /// Value maps straight onto NewVersion, so edits through either name share one store.
        /// </summary>
        public override string Value
        {
            get
            {
                return NewVersion;
            }

            set
            {
                NewVersion = value;
            }
        }

        /// <summary>
        /// Checks run in order: an unparsable OldVersion, a higher edition or a delta extension
        /// each accept outright. Otherwise the parsed proposal must exceed _highestNewVersion when
        /// known, else OldVersion; old 1.0.0 with highest related 1.1.0 and proposal 1.0.5 fails.
        /// An unparsable proposal is rejected.
        /// </summary>
        internal virtual bool IsHigherVersion
        {
            get
            {
                if (!SemanticVersion.TryParseStrict(OldVersion, out SemanticVersion oldVersion)) return true;
                if (NewEdition > OldEdition) return true;
                if (IsDeltaExtension) return true;
                if (SemanticVersion.TryParseStrict(NewVersion, out SemanticVersion newVersion))
                {
                    if(_highestNewVersion != null)
                        return _highestNewVersion < newVersion;

                    return oldVersion < newVersion;
                }

                return false;
            }
        }

        private bool _isExtension;
        /// <summary>
        /// Unlike IsDeltaExtension, this setter goes through Set. Turning it on clears the delta
        /// flag, so at most one kind of extension is active.
        /// </summary>
        public virtual bool IsExtension
        {
            get => _isExtension;
            set
            {
                Set(ref _isExtension, value);

                if (_isExtension) IsDeltaExtension = false;
                if(!IsAnyExtension)
                    ExtensionText = string.Empty;

                RaisePropertyChanged("IsAnyExtension");
                RaisePropertyChanged("ChangeClassVersion");
            }
        }
        internal bool IsValid
        {
            get
            {
                return IsValidVersion && IsHigherVersion;
            }
        }

        public bool IsAnyExtension => IsExtension || IsDeltaExtension;

        /// <summary>
        /// True only when there is no extension of either kind and the edition is unchanged.
        /// </summary>
        public bool ChangeClassVersion => !IsAnyExtension && OldEdition == NewEdition;

        internal bool IsValidExtension => IsAnyExtension && !string.IsNullOrEmpty(ExtensionText);

        /// <summary>
        /// Strict parsing requires the MAJOR.MINOR.PATCH form named in the error text below.
        /// </summary>
        internal bool IsValidVersion => !string.IsNullOrWhiteSpace(NewVersion) && SemanticVersion.TryParseStrict(NewVersion, out _);

        /// <summary>
        /// Value and NewVersion share the version errors, with the format checked before the
        /// ordering. ExtensionText is an error only when an extension kind is chosen but no text is
        /// set. Null means no error.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                if(columnName == "NewVersion" || columnName == "Value")
                {
                    if (!IsValidVersion)
                    {
                        return "New Version must have the MAJOR.MINOR.PATCH format. Pre-release extensions are allowed.";
                    }

                    if (!IsHigherVersion)
                    {
                        return "A new Version must be greater than the old version and already related new versions.";
                    }
                }
                else if(columnName == "ExtensionText")
                {
                    if(this.IsExtension && !IsValidExtension)
                    {
                        return "An extension should have an extension text.";
                    }
                    else if (this.IsDeltaExtension && !IsValidExtension)
                    {
                        return "An extension should have an extension text.";
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The OK button and value validation both rest only on IsValid: a well-formed version that
        /// is also high enough.
        /// </summary>
        protected override bool OkCommandCanExecute(object parameter)
        {
            return IsValid;
        }

        protected override bool ValidateValue(string value)
        {
            return IsValid;
        }
    }

    /// <summary>
    /// Edits the version of a whole document. The old version comes from the file name, each
    /// library enumerated from the CAEX file gets its own VersionInfoViewModel, and extension and
    /// increment choices are mirrored to them.
    /// </summary>
    public class  VersionSelectionViewModel : VersionEditViewModel
    {
        public string  CAEXFileName { get; set; } 
        public VersionSelectionViewModel(CAEXDocument document) : base()
        {
            // Libraries is built first because the NewEdition and ExtensionText setters iterate it
            // without a null check.
            Libraries = new System.Collections.ObjectModel.ObservableCollection<VersionInfoViewModel>(document.CAEXFile.Select(l =>
            {
                return new VersionInfoViewModel(l);
            }));

            CAEXFileName = document.CAEXFile.FileName;

            // The old version is read from the file-name parts, not from the CAEX content. If it
            // does not parse strictly, NewVersion stays unset.
            _fileModel = new AMLFileMetaModel(document.CAEXFile.FileName);
            OldVersion = _fileModel.Version;

            if (SemanticVersion.TryParseStrict(OldVersion, out SemanticVersion version))
            {
                // Proposal is the next patch, e.g. 2.0.1 gives 2.0.2, built without any special
                // part of the old version.
                var v = new SemanticVersion(version.Version.Major, version.Version.Minor, version.Version.Build + 1);

                NewVersion = v.ToString();
            }


            OldEdition = AMLEditionEnumExtension.AMLEditionFromEditionString(document.CAEXFile.AutomationMLEdition());
            NewEdition = OldEdition;


            // Shared through a static property of the converter rather than per instance.
            AMLEditionEnumConverter.CurrentEdition = OldEdition;

            // Extensions may be defined only when no revision of any library is itself marked as
            // an extension; a file without libraries gives true.
            CanDefineExtensions = document.CAEXFile.All(l =>
            {
                return l.Revision.All(r => !r.IsExtension);
            });

        }

        public bool CanDefineExtensions { get; }

        private string _extension;

        /// <summary>
        /// Raw extension name. A non-blank value switches delta extension on, and a blank one off,
        /// before ExtensionText is assigned, so the IsAnyExtension check does not discard the text.
        /// Foo becomes FooExtension in ExtensionText and in the file metadata.
        /// </summary>
        public string Extension
        {
            get
            {
                return _extension;
            }

            set
            {
                if (Set(ref _extension, value))
                {
                    if (!string.IsNullOrWhiteSpace( _extension) && !IsDeltaExtension)
                    {
                        IsDeltaExtension = true;
                    }
                    else if(string.IsNullOrWhiteSpace(_extension) && IsDeltaExtension)
                    {
                        IsDeltaExtension = false;
                    }

                    ExtensionText = value;
                    _fileModel.Extension = ExtensionText;
                    RaisePropertyChanged("FileName");
                }
            }
        }

        /// <summary>
        /// Appends the fixed suffix Extension to non-empty text while an extension kind is active,
        /// otherwise stores an empty string. The stored result is then copied to every library.
        /// </summary>
        public override string ExtensionText
        {
            get
            {
                return base.ExtensionText;
            }

            set
            {
                if (IsAnyExtension && !string.IsNullOrEmpty(value))
                {
                    base.ExtensionText = value + "Extension";
                }
                else
                {
                    base.ExtensionText = string.Empty;
                }

                foreach (var lib in Libraries)
                {
                    lib.ExtensionText = ExtensionText;
                }

            }
        }

        /// <summary>
        /// The base setter runs first and may clear ExtensionText; switching on re-derives it from
        /// Extension. The flag and the text are then copied to every library, whose
        /// LibraryNameExtended depends on both.
        /// </summary>
        public override bool IsDeltaExtension
        {
            get
            {
                return base.IsDeltaExtension;
            }

            set
            {
                base.IsDeltaExtension = value;

                if (value)
                {
                    ExtensionText = Extension;
                }

                RaisePropertyChanged("FileName");
                RaisePropertyChanged("Extension");
                RaisePropertyChanged("NewVersion");

                foreach (var lib in Libraries)
                {
                    lib.IsDeltaExtension = value;
                    lib.ExtensionText = ExtensionText;
                }
            }
        }

        public bool IsNewEdition => OldEdition != NewEdition && !IsAnyExtension; 

        /// <summary>
        /// A delta extension is accepted whatever the version numbers are.
        /// </summary>
        internal override bool IsHigherVersion
        {
            get
            {
                return IsDeltaExtension || base.IsHigherVersion;
            }
        }

        /// <summary>
        /// Base errors take precedence. The Extension column additionally checks the name's
        /// characters through NameValidation once an extension kind is active and its text exists.
        /// </summary>
        public override string this[string columnName]
        {
            get
            {
                var res = base[columnName];
                if (!string.IsNullOrEmpty(res))
                {
                    return res;
                }

                if (columnName == "Extension")
                {
                    if (this.IsExtension && !IsValidExtension)
                    {
                        return "An extension should have an extension text.";
                    }
                    else if (this.IsDeltaExtension && !IsValidExtension)
                    {
                        return "An extension should have an extension text.";
                    }
                    else if(IsExtension || IsDeltaExtension)
                    {
                        if (!NameValidation.HasNameValidCharacters(Extension))
                        {
                            return "Extension names may only contain the letters[a - z], " +
                            $"[A - Z], [-,{'.'}] as well as [0 - 9], no spaces.";
                        }
                    }
                }


                return null;
            }
        }

        /// <summary>
        /// Turning the plain extension on rebuilds ExtensionText from Extension, and through that
        /// setter every library's text.
        /// </summary>
        public override bool IsExtension
        {
            get
            {
                return base.IsExtension;
            }

            set
            {
                base.IsExtension = value;
                if (value)
                {
                    ExtensionText = Extension;
                }

                RaisePropertyChanged("FileName");
                RaisePropertyChanged("NewVersion");
                RaisePropertyChanged("Extension");
            }
        }

        public System.Collections.ObjectModel.ObservableCollection<VersionInfoViewModel> Libraries { get; set; }

        /// <summary>
        /// A chosen extension needs text, and then both the document proposal and every library
        /// proposal must be valid.
        /// </summary>
        protected override bool OkCommandCanExecute(object parameter)
        {
            if (IsAnyExtension && !IsValidExtension) return false;

            if (IsValid)
            {
                return Libraries.All(l =>
                {
                    return l.IsValid;
                });
            }

            return false;
        }


        /// <summary>
        /// Row for one library: the old version is the library's Version, or 1.0.0 when it is
        /// missing or cannot be read, and the proposal is its next patch. It keeps no file metadata
        /// and no highest new version, so IsHigherVersion compares with OldVersion only.
        /// </summary>
        public class VersionInfoViewModel : VersionEditViewModel
        {
            public VersionInfoViewModel(CAEXObject l)
            {
                LibraryName = l.Name;

                OldEdition = AMLEditionEnumExtension.AMLEditionFromEditionString(l.AutomationMLEdition());
                NewEdition = OldEdition;

                if (l.Version == null)
                {
                    OldVersion = "1.0.0";
                }
                else
                {
                    var v = l.SemanticVersion("1.0.0");
                    if (v == null)
                    {
                        OldVersion = "1.0.0";
                    }
                    else
                    {
                        OldVersion = v.ToNormalizedString();
                    }
                }

                if (SemanticVersion.TryParseStrict(OldVersion, out SemanticVersion version))
                {
                    var v = new SemanticVersion(version.Version.Major, version.Version.Minor, version.Version.Build + 1);

                    NewVersion = v.ToString();
                }
            }

            
            /// <summary>
            /// Raises LibraryNameExtended so the displayed name follows text pushed down from the
            /// parent.
            /// </summary>
            public override string ExtensionText
            { 
                get
                {
                    return base.ExtensionText;
                }

                set
                {
                    base.ExtensionText = value;
                    RaisePropertyChanged("LibraryNameExtended");
                }
            }

            public string LibraryName { get; set; }

            /// <summary>
            /// With a delta extension the name gets an underscore and the extension text, e.g. Lib
            /// with FooExtension shows Lib_FooExtension; otherwise it is the plain name.
            /// </summary>
            public string LibraryNameExtended => IsDeltaExtension ? LibraryName + "_" + ExtensionText : LibraryName + "";


        }
    }
}
