/*
 * Holds the editor's settings in one static instance of a property bag, created by the static
 * constructor with a typed default value for each known setting, each tagged with a section name.
 * Static read-only shortcuts read single settings and cast the stored object to bool. LoadSettings
 * matches the elements of an XML file to these settings, first by section and then by element
 * name, and adds settings it does not know with a type guessed from their text. SaveSettings
 * writes every setting back as a fresh document, one element per section under a config root.
 * Notify is false while a load runs, and every change notification also re-raises four of the
 * static shortcut names.
 */
using Aml.Editor.ViewModels;
using Aml.Editor.Properties;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;

namespace Aml.Editor.Util
{

    /// <summary>
    /// Singleton Class to save all modified settings
    /// </summary>
    public class AMLConfig : PropertyBag
    {
        /// <summary>
        /// Single-character answer codes; YES is the default of the drag-and-drop attribute
        /// recreation setting seeded below.
        /// </summary>
        public const char ASK = '?';
        /// <summary>
        /// Most of these header names also serve as keys of boolean settings in the visual settings
        /// section, seeded in the static constructor.
        /// </summary>
        public const string AttributeValueHeader = "Value";
        public const string ClassClassHeader = "Class-Class";
        public const string ClassInstanceHeader = "Class-Instance";
        public const string ContainerHeader = "Container";
        public const string DocumentHeader = "Document";
        public const string ExternalDataHeader = "External-Datareferences";
        public const string ExternalsHeader = "Externals";
        public const string IdentHeader = "Identification";
        public const string InformationHeader = "Information";
        public const string InstanceInstanceHeader = "Instance-Instance";
        public const string LibRelationHeader = "Library Dependencies";
        public const char NO = 'N';
        public const string RelationHeader = "Relations";
        /// <summary>
        /// Section names become XML element names under the root in SaveSettings and are searched
        /// for by name in LoadSettings, so renaming one means a file saved earlier no longer
        /// matches that section.
        /// </summary>
        public const string SEC_AMLFILE_ASSOC = "AMLFileAssociation";
        public const string SEC_DRAG_DROP = "DragAndDrop";
        public const string SEC_FILE_HISTORY = "FileHistory";
        public const string SEC_GENERAL = "GeneralSettings";
        public const string SEC_LAYOUT_FILE_HISTORY = "LayoutFileHistory";
        public const string SEC_PLUGIN = "PluginActivation";
        public const string SEC_SCHEMA_LOCATION = "SchemaLocation";
        public const string SEC_TREE_LAYOUT = "TreeLayout";
        public const string SEC_VISUAL_SETTINGS = "VisualSettings";
        /// <summary>
        /// Setting names are both lookup keys and XML element names; a value saved under a name
        /// that GetProperty no longer finds is loaded as a new setting with a guessed type instead
        /// of updating the default.
        /// </summary>
        public const string SET_ALWAYS_EXPAND_LINK = "AlwaysExpandLink";
        public const string SET_ATTRIBUTVALUE_VERIFICATION = "AttributeValueVerification";
        public const string SET_AUTOMATIC_DERIVATION = "AutoDerived";
        public const string SET_AUTOSAVE = "SetAutoSaveMode";
        public const string SET_CAEX_SCHEMA_LOCATION = "CAEXSchemaLocation";
        public const string SET_CAEX3_AS_DEFAULT = "DefaultCAEX3";
        public const string SET_CHECK_CAEX = "CheckCAEX";
        public const string SET_CHECK_CROSSREF = "CheckCrossReferences";
        public const string SET_CLASS_EXTENSION = "ClassExtension";
        public const string SET_COPY_EXTENSION = "CopyExtension";
        public const string SET_DRAG_DROP_CONFIRM = "ConfirmationDialogEnabled";
        public const string SET_DRAG_DROP_ENABLED = "DragAndDropEnabled";
        public const string SET_DRAW_COLORED_LINES = "DrawColoredLines";
        public const string SET_DRAW_DASHED_LINES = "DrawDashedLines";
        public const string SET_ENABLE_CAEX3 = "EnableCAEX3";
        public const string SET_ENABLE_VERSIONUPDATE = "EnableVersionUpdates";
        public const string SET_ENABLE_WIZARDS = "EnableModelingWizards";
        public const string SET_EXTERNAL_FILES = "SetExternalFiles";
        public const string SET_HORIZONTALLINE_OFFSET = "HorizontalLineOffset";
        public const string SET_INCLUDE_STANDARD_LIBS = "IncludeStandardLibs";
        public const string SET_INITIAL_EXPAND_ATTRIBUTECOLLECTION = "InitiallyExpandAttributeViewCollections";
        public const string SET_INSTANCE_EXTENSION = "InstanceExtension";
        public const string SET_INTERFACE_GROUPING = "ShowVirtualInterfaceGroupNode";
        public const string SET_INTERFACE_ORDER = "InterfaceOrder";
        public const string SET_INTERNAL_ELEMENT_ORDER = "InternalElementOrder";
        public const string SET_INTERNAL_LINK_SUMMARY = "InternalLinkSummaryEnabled";
        public const string SET_ITEM_STYLE_WITH_REF = "ItemStyleWithReferencesEnabled";
        public const string SET_ITEM_STYLE_WITH_VERSION = "ItemStyleWithVersionEnabled";
        public const string SET_JUMP_MODE = "LineJumpMode";
        public const string SET_LIBRARY_DEPENDENCY_DIAGRAM = "EnableLibraryDependencyDiagram";
        public const string SET_LIBRARY_DEPENDENCY_DIAGRAM_DEEP = "IncludeDeepDependenciesInDiagram";
        public const string SET_LINK_CARDINALITY_ENABLED = "LinkCardinalityEnabled";
        public const string SET_MAPPING_ORDER = "MappingOrder";
        public const string SET_MIRROR_TREE_ENABLED = "MirrorTreeEnabled";
        public const string SET_NAME_SIZE = "TreeNodeNameSize";
        public const string SET_NAMEEDIT_ON_DOUBLECLICK = "NameEditOnDoubleClick";
        public const string SET_OFFLINE = "OfflineMode";
        public const string SET_OPEN_LAST_DOCUMENT = "OpenLastDocument";
        public const string SET_OPEN_PLCOPEN = "OpenPLCopenXMLAutomatically";
        public const string SET_PRESERVE_WHITESPACE = "PreserveWhitespace";
        public const string SET_RECREATE_ATTRIBUTE_INSTANCE = "RecreateAttributeInstance";
        public const string SET_RELATE_LIBRARY_VERSIONS = "SetLibraryVersions";
        public const string SET_REMINDER = "RemindUpdateDate";
        public const string SET_RESOLVE_EXTERNALS = "ResolveExternalReferences";
        public const string SET_ROLE_GROUPING = "ShowVirtualRoleGroupNode";
        public const string SET_ROLE_REQUIREMENTS = "RoleRequirementsEnabled";
        public const string SET_ROLEREQ_ORDER = "RoleReqOrder";
        public const string SET_SAVE_EXTERNALS = "SaveExternals";
        public const string SET_SAVE_EXTERNALS_DEEP = "SaveExternalsDeep";
        public const string SET_SAVE_EXTERNALS_FLAT = "SaveExternalsFlat";
        public const string SET_SHOW_ASK_DIALOG = "ShowAskForActionDialog";
        public const string SET_SHOW_ATTRIBUTESINITIAL_DELAY_TIME = "ShowAttributesInitialDelay";
        public const string SET_SHOW_DESCRIPTIONS = "ShowDescriptions";
        public const string SET_SHOW_START_PAGE = "ShowStartPage";
        public const string SET_SHOWATTRIBUTES_IN_TOOLTIP = "ShowAttributesInToolTip";
        public const string SET_SHOWFULLPATH_IN_REFERENCE = "ShowFullPathInRoleReferenceItems";
        public const string SET_SIGNED_LIBRARY_PROTECTION = "SignedLibraryProtection";
        public const string SET_ALWAYS_VIEW_EXTERNALS = "AlwaysViewExternals";
        public const string SET_STRICT_ID_VALIDATION_IN_SUC = "StrictIDValidationinSUC";
        public const string SET_SUPPORTED_ROLE_ORDER = "SupportedRoleOrder";
        public const string SET_TABULAR_EDITOR = "AttributeTabularEditor";
        public const string SET_THEME = "SelectedTheme";
        public const string SET_TRIED_TOASSOCIATE = "TriedToAssociate";
        public const string SET_USE_SI_UNIT = "SIforUnitsOfMeasure";
        public const string SET_USE_UNECE_CODE = "UNECECodesforUnitsOfMeasure";
        public const string SET_VALIDATE_EDITOR = "ValidateEditor";
        public const string SET_VERSION = "ApplicationVersion";
        public const string SET_VERTICALLINE_OFFSET = "VerticalLineOffset";
        public const string SET_ZOOM_FACTOR = "ZoomFactor";
        public const string SourceHeader = "Source";
        public const string StatisticsHeader = "Statistics";
        public const string ValidationHeader = "Validation";
        public const string VersionHeader = "Versioning";
        public const char YES = 'Y';

        /// <summary>
        /// Runs once before the first use of Instance or any static property, so every shortcut
        /// below can rely on all of these defaults existing; reading a const does not trigger it.
        /// </summary>
        static AMLConfig()
        {
            // The value type given to each SettingsObject is the type the shortcuts cast to, so a
            // boolean setting read by a shortcut must stay SettingsObject<bool>; the reminder
            // default is the time of type initialization, formatted with the current culture.
            Instance = new AMLConfig(new List<IProperty>
            {
                new SettingsObject<string>(SEC_SCHEMA_LOCATION, SET_CAEX_SCHEMA_LOCATION,Path.Combine(AMLUtils.AutomationMLEditorLocalApplicationFolder, "CAEX_ClassModel_V2.15.xsd")),
                new SettingsObject<string>(SEC_VISUAL_SETTINGS, SET_CLASS_EXTENSION, "_class_"),
                new SettingsObject<string>(SEC_VISUAL_SETTINGS, SET_COPY_EXTENSION, "_copy_"),
                new SettingsObject<string>(SEC_VISUAL_SETTINGS, SET_INSTANCE_EXTENSION, "_instance_"),

                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_ITEM_STYLE_WITH_REF,true),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_ITEM_STYLE_WITH_VERSION,false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_MIRROR_TREE_ENABLED,false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_ROLE_REQUIREMENTS,false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_LINK_CARDINALITY_ENABLED,true),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_SHOW_DESCRIPTIONS, true),

                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_INTERNAL_LINK_SUMMARY, false),

                new SettingsObject<double>(SEC_VISUAL_SETTINGS, SET_ZOOM_FACTOR, 1.0),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_SHOW_START_PAGE, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_ENABLE_CAEX3,true),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_CAEX3_AS_DEFAULT, true),

                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_SHOWATTRIBUTES_IN_TOOLTIP,  true),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_SHOWFULLPATH_IN_REFERENCE,  true),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_STRICT_ID_VALIDATION_IN_SUC,  true),

                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_INTERFACE_GROUPING, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_ROLE_GROUPING, false),

                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_VALIDATE_EDITOR, true),
                new SettingsObject<double>(SEC_VISUAL_SETTINGS, SET_NAME_SIZE, 550d),

                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, AttributeValueHeader, true),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, IdentHeader, true),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, InformationHeader, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, RelationHeader, true),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SourceHeader, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, VersionHeader, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, DocumentHeader, true),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, ContainerHeader, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, ExternalsHeader, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, StatisticsHeader, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, InstanceInstanceHeader, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, ExternalDataHeader, false),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, ClassClassHeader, false),

                new SettingsObject<int>(SEC_VISUAL_SETTINGS, SET_VERTICALLINE_OFFSET, 2),
                new SettingsObject<int>(SEC_VISUAL_SETTINGS, SET_HORIZONTALLINE_OFFSET, 4),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_DRAW_DASHED_LINES, false),
                new SettingsObject<string>(SEC_VISUAL_SETTINGS, SET_JUMP_MODE, "none"),
                new SettingsObject<bool>(SEC_VISUAL_SETTINGS, SET_DRAW_COLORED_LINES, false),
                new SettingsObject<int>(SEC_VISUAL_SETTINGS, SET_SHOW_ATTRIBUTESINITIAL_DELAY_TIME, 2000),

                new SettingsObject<int>(SEC_TREE_LAYOUT, SET_INTERFACE_ORDER,1),
                new SettingsObject<int>(SEC_TREE_LAYOUT, SET_INTERNAL_ELEMENT_ORDER, 2),
                new SettingsObject<int>(SEC_TREE_LAYOUT, SET_SUPPORTED_ROLE_ORDER, 3),
                new SettingsObject<int>(SEC_TREE_LAYOUT, SET_ROLEREQ_ORDER, 4),
                new SettingsObject<int>(SEC_TREE_LAYOUT, SET_MAPPING_ORDER, 5),
                new SettingsObject<bool>(SEC_TREE_LAYOUT, SET_TABULAR_EDITOR, false),
                new SettingsObject<bool>(SEC_TREE_LAYOUT, SET_NAMEEDIT_ON_DOUBLECLICK,false),

                new SettingsObject<bool>(SEC_GENERAL, SET_ATTRIBUTVALUE_VERIFICATION, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_OPEN_PLCOPEN, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_CHECK_CROSSREF, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_ALWAYS_EXPAND_LINK, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_INITIAL_EXPAND_ATTRIBUTECOLLECTION, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_USE_UNECE_CODE, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_USE_SI_UNIT, true),

                new SettingsObject<bool>(SEC_GENERAL, SET_RESOLVE_EXTERNALS, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_SAVE_EXTERNALS, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_SAVE_EXTERNALS_DEEP, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_SAVE_EXTERNALS_FLAT, true),

                new SettingsObject<bool>(SEC_GENERAL, SET_LIBRARY_DEPENDENCY_DIAGRAM, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_LIBRARY_DEPENDENCY_DIAGRAM_DEEP, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_EXTERNAL_FILES, true),

                new SettingsObject<bool>(SEC_GENERAL, SET_RELATE_LIBRARY_VERSIONS, true),

                new SettingsObject<bool>(SEC_GENERAL, SET_AUTOMATIC_DERIVATION, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_AUTOSAVE, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_INCLUDE_STANDARD_LIBS, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_OPEN_LAST_DOCUMENT, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_CHECK_CAEX, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_OFFLINE, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_ENABLE_WIZARDS, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_ENABLE_VERSIONUPDATE, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_PRESERVE_WHITESPACE, true),
                new SettingsObject<bool>(SEC_GENERAL, SET_SHOW_ASK_DIALOG, false),
                new SettingsObject<bool>(SEC_GENERAL, SET_SIGNED_LIBRARY_PROTECTION , true),
                new SettingsObject<bool>(SEC_GENERAL, SET_ALWAYS_VIEW_EXTERNALS , false),

                new SettingsObject<string>(SEC_FILE_HISTORY, "File1",""),
                new SettingsObject<string>(SEC_FILE_HISTORY, "File2",""),
                new SettingsObject<string>(SEC_FILE_HISTORY, "File3",""),
                new SettingsObject<string>(SEC_FILE_HISTORY, "File4",""),
                new SettingsObject<string>(SEC_FILE_HISTORY, "File5",""),
                new SettingsObject<string>(SEC_FILE_HISTORY, "File6",""),
                new SettingsObject<string>(SEC_FILE_HISTORY, "File7",""),
                new SettingsObject<string>(SEC_FILE_HISTORY, "File8",""),

                new SettingsObject<string>(SEC_LAYOUT_FILE_HISTORY, "LayoutFile1",""),
                new SettingsObject<string>(SEC_LAYOUT_FILE_HISTORY, "LayoutFile2",""),
                new SettingsObject<string>(SEC_LAYOUT_FILE_HISTORY, "LayoutFile3",""),
                new SettingsObject<string>(SEC_LAYOUT_FILE_HISTORY, "LayoutFile4",""),
                new SettingsObject<string>(SEC_LAYOUT_FILE_HISTORY, "LayoutFile5",""),

                new SettingsObject<bool>(SEC_DRAG_DROP,SET_DRAG_DROP_ENABLED, true),
                new SettingsObject<bool>(SEC_DRAG_DROP,SET_DRAG_DROP_CONFIRM, true),
                new SettingsObject<char>(SEC_DRAG_DROP,SET_RECREATE_ATTRIBUTE_INSTANCE, YES),

                new SettingsObject<bool>(SEC_AMLFILE_ASSOC, SET_TRIED_TOASSOCIATE, false),
                new SettingsObject<int>(SEC_VISUAL_SETTINGS, SET_THEME, 3),
                new SettingsObject<bool>(SEC_PLUGIN, "Reset",false),
                new SettingsObject<string>(SEC_GENERAL, SET_VERSION, string.Empty),
                new SettingsObject<string>(SEC_GENERAL, SET_REMINDER, DateTime.Now.ToString(System.Globalization.CultureInfo.CurrentCulture)),

            });
        }

        /// <summary>
        /// Private and called only from the static constructor, so Instance is the single object of
        /// this class.
        /// </summary>
        private AMLConfig(List<IProperty> properties) : base(properties)
        {
        }

        /// <summary>
        /// Indicates that attributes with no classes above them schould be expanded.
        /// </summary>
        public static bool AutoExpand
        {
            // Each shortcut reads the current value through Instance at every call, so it reflects
            // changes made through the indexer or a load; the cast needs the stored value to be a
            // bool.
            get { return (bool)Instance.GetPropertyValue(SET_INITIAL_EXPAND_ATTRIBUTECOLLECTION); }
        }

        /// <summary>
        /// Indicates that all document changes get automatically saved.
        /// </summary>
        public static bool AutoSaveMode
        {
            // Its default is true, and the name is re-raised on every property change in
            // OnPropertyChanged.
            get { return (bool)Instance.GetPropertyValue(SET_AUTOSAVE); }
        }

        /// <summary>
        /// Indicates that external references schould be saved too.
        /// </summary>
        public static bool CanSaveExternals
        {
            // Default true; re-raised on every property change so bindings to it refresh.
            get { return (bool)Instance.GetPropertyValue(SET_SAVE_EXTERNALS); }
        }

        /// <summary>
        /// Disable external file access
        /// </summary>
        public static bool DisableExternalFiles
        {
            get
            {
                // Negation of the same setting that EnableExternalFiles returns, so the two
                // properties always return opposite values.
                return !((bool)Instance.GetPropertyValue(SET_EXTERNAL_FILES));
            }
        }

        /// <summary>
        /// Enable external file access
        /// </summary>
        public static bool EnableExternalFiles
        {
            get
            {
                // Default true, so external file access is enabled until a loaded file or the
                // indexer changes it.
                return (bool)Instance.GetPropertyValue(SET_EXTERNAL_FILES);
            }
        }

        /// <summary>
        /// Reads the version update setting, which defaults to true.
        /// </summary>
        public static bool EnableVersionUpdateReport
        {
            get { return (bool)Instance.GetPropertyValue(SET_ENABLE_VERSIONUPDATE); }
        }

        /// <summary>
        /// Accesses the singleton instance of <see cref="Aml.Editor.Util.AMLConfig"/>.
        /// </summary>

        public static AMLConfig Instance { get; }

        /// <summary>
        /// Indicates that a attribute value change has to be verified by the user before being saved.
        /// </summary>
        public static bool IsAttributeVerification
        {
            // Default true; this is one of the four names re-raised on every property change.
            get { return (bool)Instance.GetPropertyValue(SET_ATTRIBUTVALUE_VERIFICATION); }
        }

        /// <summary>
        /// Indicates that the AutomationMLEditor is in offline mode.
        /// </summary>
        public static bool IsOffline
        {
            // Default false, so the editor starts out not in offline mode.
            get { return (bool)Instance.GetPropertyValue(SET_OFFLINE); }
        }

        /// <summary>
        /// Indicates that external references schould be resolved initially.
        /// </summary>
        /// <value>
        ///   <c>true</c> if [resolve externals]; otherwise, <c>false</c>.
        /// </value>
        public static bool ResolveExternals
        {
            // Returns true without reading the stored resolve-externals setting, so changing that
            // setting does not change what this property returns.
            get { return true; }
        }

        /// <summary>
        /// Default false; read independently of CanSaveExternals, so both may be true together.
        /// </summary>
        public static bool SaveExternalsDeep
        {
            get { return (bool)Instance.GetPropertyValue(SET_SAVE_EXTERNALS_DEEP); }
        }

        /// <summary>
        /// Default true; re-raised on every property change.
        /// </summary>
        public static bool ShowDependencyGraph
        {
            get { return (bool)Instance.GetPropertyValue(SET_LIBRARY_DEPENDENCY_DIAGRAM); }
        }

        /// <summary>
        /// Default false; unlike ShowDependencyGraph, it is not re-raised in OnPropertyChanged.
        /// </summary>
        public static bool ShowDependencyGraphDeep
        {
            get { return (bool)Instance.GetPropertyValue(SET_LIBRARY_DEPENDENCY_DIAGRAM_DEEP); }
        }

        /// <summary>
        /// Gets all settings and groups them by their sections.
        /// </summary>
        /// <value>
        /// The sections.
        /// </value>
        public ILookup<string, IProperty> Sections
        {
            // Builds a new lookup from the current settings on every get, so settings added by
            // LoadSettings appear in it; the cast assumes every stored property implements
            // ISettingsObject.
            get { return DynamicSettings.Values.ToLookup(s => ((ISettingsObject)s).SectionName); }
        }

        /// <summary>
        /// False while LoadSettings runs and true after it finishes; it starts out false before any
        /// load and stays false if an exception escapes LoadSettings.
        /// </summary>
        internal static bool Notify
        {
            get;
            private set;

        }

        /// <summary>
        /// Gets or sets the <see cref="System.Object" /> with the specified name.
        /// </summary>
        /// <value>
        /// The <see cref="System.Object" />.
        /// </value>
        /// <param name="name">The name.</param>
        /// <returns></returns>
        public object this[string name]
        {
            get
            {
                // Looks the setting up by name alone; sections play no part in indexer access.
                return GetPropertyValue(name);
            }
            set
            {
                // The value is stored first so that handlers raised below read the new value.
                SetPropertyValue(name, value);
                // "Item[]" is the name WPF data binding watches to refresh indexer bindings such
                // as this["ZoomFactor"]; through the override, this also re-raises the four
                // shortcut names.
                OnPropertyChanged($"Item[]");
            }
        }

        /// <summary>
        /// Loads the settings from a specific file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void LoadSettings([NotNull] string fileName)
        {
            // Cleared before reading so that other code can tell a load is in progress; it is set
            // back only at the end of the method.
            Notify = false;
            var doc = new XmlDocument();

            try
            {
                // If loading fails, doc stays empty, SelectSingleNode finds no section below, and
                // every setting keeps its current value.
                doc.Load(fileName);
            }
            catch (IOException ex)
            {
                // When there is no main window, the coalesce throws InvalidOperationException
                // instead of showing the message, and that exception leaves the method.
                _ = MessageBox.Show(Application.Current.MainWindow ?? throw new InvalidOperationException(), $"Error loading configuration file: {fileName} ,{ex.Message}", "AMLEditor",
                       MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (XmlException ex)
            {
                _ = MessageBox.Show(Application.Current.MainWindow ?? throw new InvalidOperationException(), $"Error loading configuration file: {fileName} ,{ex.Message}", "AMLEditor",
                       MessageBoxButton.OK, MessageBoxImage.Error);
                // A file that is not well-formed XML is deleted after the message, so a later load
                // does not report it again and the next save writes a new one.
                File.Delete(fileName);
            }

            // Only sections that already hold at least one setting are searched, so a section in
            // the file with no known setting is skipped; GroupBy buffers all settings before the
            // first group, so AddProperty calls inside the loop do not disturb this enumeration.
            foreach (var sec in DynamicSettings.Values.GroupBy(s => ((ISettingsObject)s).SectionName))
            {
                // A "//" query returns the first element with that name anywhere in the document,
                // not only directly under the root.
                var section = doc.SelectSingleNode("//" + sec.Key);
                // An empty property pattern, which matches any non-null node.
                if (section is
                {
#pragma warning disable IDE0055
                })
#pragma warning restore IDE0055
                {
                    foreach (XmlNode node in section.ChildNodes)
                    {
                        // The lookup uses only the element name, so a known setting found under a
                        // different section still updates that existing setting.
                        var xProp = GetProperty(node.Name);
                        if (xProp != null)
                        {
                            // The CAEX 3 switch is not taken from the file while the main view
                            // model already has a document, so its value stays fixed for a
                            // document that is already loaded.
                            if (xProp.PropertyName == SET_ENABLE_CAEX3)
                            {
                                if ((MainViewModel.Instance?.CAEXDocument) is { })
                                {
                                    continue;
                                }
                            }

                            // The raw element text is assigned; any conversion to the setting's
                            // value type is left to the PropertyValue setter.
                            xProp.PropertyValue = node.InnerText;
                            if (((ISettingsObject)xProp).SectionName == SEC_LAYOUT_FILE_HISTORY)
                            {
                                // Derives the plain history key from the layout one, for example
                                // "LayoutFile3" becomes "File3", and then looks for
                                // "//LayoutFileHistory/File3" in the file.
                                var key = xProp.PropertyName.Replace("Layout", "");
                                if (doc.SelectSingleNode("//" + ((ISettingsObject)xProp).SectionName + "/" + key) != null)
                                {
                                    xProp.PropertyValue = node.InnerText;
                                }
                                else
                                {
                                    continue;
                                }
                            }
                        }
                        else
                        {
                            // A setting that is not known is added to the section being read, with
                            // its type guessed in the order bool, int, double, string: "true"
                            // gives bool, "1" gives int because bool.TryParse accepts only true or
                            // false, "2.5" gives double, and empty text gives an empty string.
                            if (bool.TryParse(node.InnerText, out bool x))
                            {
                                AddProperty(new SettingsObject<bool>(sec.Key, node.Name, x));
                            }
                            else
                            {
                                if (int.TryParse(node.InnerText, out int xn))
                                {
                                    AddProperty(new SettingsObject<int>(sec.Key, node.Name, xn));
                                }
                                else
                                {
                                    // double.TryParse uses the current culture, matching how
                                    // SaveSettings writes doubles with ToString, so a value saved
                                    // and loaded under the same culture is read back as the same
                                    // number.
                                    if (double.TryParse(node.InnerText, out double xd))
                                    {
                                        AddProperty(new SettingsObject<double>(sec.Key, node.Name, xd));
                                    }
                                    else
                                    {
                                        AddProperty(new SettingsObject<string>(sec.Key, node.Name, node.InnerText));
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Set back only on normal completion; the loop above has no exception handling of its
            // own.
            Notify = true;
        }

        /// <summary>
        /// Saves the settings to a specific file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        public void SaveSettings([NotNull] string fileName)
        {
            // Starts from an empty config root, so the file is rewritten from the current settings
            // alone and elements in the old file that are not settings are dropped.
            var doc = new XmlDocument();

            doc.LoadXml(@"<?xml version=""1.0"" encoding=""UTF-8""?><config></config>");

            // Uses the same grouping as LoadSettings, so every section written here is one that
            // LoadSettings searches for.
            foreach (var sec in DynamicSettings.Values.GroupBy(s => ((ISettingsObject)s).SectionName))
            {
                var secNode = doc.CreateElement(sec.Key);
                _ = (doc.DocumentElement?.AppendChild(secNode));

                foreach (var prop in sec)
                {
                    var xProp = prop as ISettingsObject;
                    // Properties that are not ISettingsObject get no element and are skipped.
                    var settingNode = xProp == null ? null : secNode.OwnerDocument?.CreateElement(xProp.PropertyName);
                    if (settingNode == null)
                    {
                        continue;
                    }

                    // ToString gives "True" or "False" for bools, which bool.TryParse reads back
                    // regardless of case, and "Y" for the YES char.
                    settingNode.InnerText = xProp.PropertyValue.ToString();
                    _ = secNode.AppendChild(settingNode);

                }
            }

            try
            {
                // Only the save is guarded; errors while building the document above leave the
                // method.
                doc.Save(fileName);
            }
            catch (IOException ex)
            {
                // As in LoadSettings, a missing main window makes the coalesce throw, and that
                // exception is not caught by the catch blocks after it.
                _ = MessageBox.Show(Application.Current.MainWindow ?? throw new InvalidOperationException(), $"Error loading configuration file: {fileName} ,{ex.Message}", "AMLEditor",
                       MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (XmlException ex)
            {
                _ = MessageBox.Show(Application.Current.MainWindow ?? throw new InvalidOperationException(), $"Error loading configuration file: {fileName} ,{ex.Message}", "AMLEditor",
                       MessageBoxButton.OK, MessageBoxImage.Error);
            }
            catch (Exception ex)
            {
                // Any other failure while saving is written to the console and not rethrown, so
                // the caller cannot tell the save failed.
                Console.WriteLine("ex: " + ex.Message);
            }
        }

        /// <summary>
        /// Calls the base method directly, not the override, so it raises only the given name;
        /// calling the override here would raise the four names again and never end.
        /// </summary>
        internal void RaisePropertyChanged(string name)
        {
            base.OnPropertyChanged(name);
        }

        /// <summary>
        /// Every change, including those from the indexer, also raises notifications for these four
        /// static shortcuts so that bindings to them read the new value; other shortcuts are not
        /// re-raised here.
        /// </summary>
        protected override void OnPropertyChanged(string propertyName)
        {
            base.OnPropertyChanged(propertyName);

            RaisePropertyChanged(nameof(IsAttributeVerification));
            RaisePropertyChanged(nameof(CanSaveExternals));
            RaisePropertyChanged(nameof(ShowDependencyGraph));
            RaisePropertyChanged(nameof(AutoSaveMode));
        }
    }
}
