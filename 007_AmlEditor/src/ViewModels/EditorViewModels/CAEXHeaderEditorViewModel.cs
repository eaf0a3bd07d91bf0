/*
 * Chooses and builds the property editor that shows the header of the selected AML node, picking
 * an editor class by the CAEX object's runtime type. With no node selected, it falls back to the
 * header of the open document's file, or to no editor if no file is loaded. Each replacement
 * disposes the previous editor first, and an editor already showing the requested object is kept.
 * Every editor receives a callback to IsEnabled, so it reads the current enabled state rather than
 * a copy. A second constructor pins the editor to one fixed object and blocks all later selection
 * changes.
 */
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Toolkit.ViewModel;
using System;
using System.IO;

namespace Aml.Editor.ViewModels.EditorViewModels
{
    /// <summary>
    /// Viewmodel for the <see cref="CAEXBasicObject"/>
    /// editor.
    /// </summary>
    public class CAEXHeaderEditorViewModel : PropertyEditorViewModel
    {

        /// <summary>
        /// True only for the selection-driven constructor; the fixed-object constructor sets it to
        /// false after chaining.
        /// </summary>
        private readonly bool _canChange;

        protected override bool ChangeSelectedObject(AMLNodeViewModel? amlNode)
        {
            // A view-model pinned to a fixed object ignores every selection change.
            if (!_canChange)
                return false;
            if (!base.ChangeSelectedObject(amlNode))
                return false;
            if (amlNode == null)
            {
                // With no node and no loaded file, the old editor is disposed and nothing is
                // shown.
                if (MainViewModel.Instance.CAEXDocument?.CAEXFile == null)
                {
                    PropertyEditor?.Dispose();
                    PropertyEditor = null;
                    return false;
                }
                else
                {
                    IsEnabled = true;
                    // If the file header is already shown it is kept, avoiding a rebuild.
                    if (PropertyEditor?.CAEXObject is CAEXWrapper ce && ce == MainViewModel.Instance.CAEXDocument?.CAEXFile)
                        return true;
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXHeaderEditor(MainViewModel.Instance.CAEXDocument.CAEXFile, Expansions, () => IsEnabled);
                    RaisePropertyChanged("DisplayName");
                    return true;
                }

            }

            // Keeps the current editor when it already shows this node's object.
            if (PropertyEditor?.CAEXObject as CAEXWrapper == amlNode?.CAEXObject)
                return true;

            // amlNode is non-null here because the null case returned above. C# takes the first
            // matching case, so the CAEXObject and default branches receive only objects matching
            // none of the specific types listed before them.
            switch (amlNode.CAEXObject)
            {
                case InternalElementType interfaceClass:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXInternalElementEditor(interfaceClass, Expansions, () => IsEnabled);
                    break;
                case ExternalInterfaceType externalInterface:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXExternalInterfaceHeader(externalInterface, Expansions, () => IsEnabled);
                    break;
                case SystemUnitFamilyType systemUnitClass:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXClassEditor<SystemUnitFamilyType>(systemUnitClass, Expansions, () => IsEnabled);
                    break;
                case InterfaceFamilyType interfaceClass:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXClassEditor<InterfaceFamilyType>(interfaceClass, Expansions, () => IsEnabled);
                    break;
                case RoleFamilyType roleClass:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXClassEditor<RoleFamilyType>(roleClass, Expansions, () => IsEnabled);
                    break;
                case AttributeFamilyType attributeType:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new Aml.Editor.ViewModels.PropertyEditor.CAEXClassEditor<AttributeFamilyType>(attributeType, Expansions, () => IsEnabled);
                    break;
                case RoleRequirementsType roleReq:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXRoleReqEditor(roleReq, Expansions, () => IsEnabled);
                    break;
                case SupportedRoleClassType suppRole:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXSuppRoleEditor(suppRole, Expansions, () => IsEnabled);
                    break;
                case InterfaceNameMappingType interfaceMap:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXInterfaceNameMappingEditor(interfaceMap, Expansions, () => IsEnabled);
                    break;
                case AttributeNameMappingType attributeMap:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXAttributeNameMappingEditor(attributeMap, Expansions, () => IsEnabled);
                    break;
                case InterfaceIDMappingType interfaceID:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXInterfaceIDMappingEditor(interfaceID, Expansions, () => IsEnabled);
                    break;
                case AttributeType attribute:
                    PropertyEditor?.Dispose();
                    // Attributes get the attribute header editor only under the CAEX 3.0 schema;
                    // under any other schema they get the generic object header editor.
                    PropertyEditor = attribute.CAEXSchema() == CAEXDocument.CAEXSchema.CAEX3_0 ? new CAEXAttributeHeaderEditor(attribute, Expansions, () => IsEnabled) : new CAEXObjectHeaderEditor(attribute, Expansions, () => IsEnabled);
                    break;
                case CAEXObject caexObject:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXObjectHeaderEditor(amlNode.CAEXObject, Expansions, () => IsEnabled);
                    break;
                default:
                    PropertyEditor?.Dispose();
                    PropertyEditor = new CAEXHeaderEditor(amlNode.CAEXObject, Expansions, () => IsEnabled);
                    break;
            }
            return true;
        }

        public CAEXHeaderEditorViewModel(MainViewModel instance) : base(instance)
        {
            Name = "Header";

            // These header field names are registered with the field chooser in this order.
            FieldSelection = new AttributeFieldSelectionViewModel();
            FieldSelection.AddField("ChangeMode");
            FieldSelection.AddField("Description");
            FieldSelection.AddField("Version");
            FieldSelection.AddField("Revision");
            FieldSelection.AddField("Copyright");
            FieldSelection.AddField("AdditionalInformation");
            FieldSelection.AddField("RevisionDate");
            FieldSelection.AddField("OldVersion");
            FieldSelection.AddField("NewVersion");
            FieldSelection.AddField("AuthorName");
            FieldSelection.AddField("Comment");
            FieldSelection.AddField("SourceObjectInformation");
            FieldSelection.AddField("SourceObjID");
            FieldSelection.AddField("OriginID");
            _canChange = true;
        }

        public CAEXHeaderEditorViewModel(MainViewModel instance, CAEXBasicObject caexObject)
            : this(instance)
        {
            // The chained constructor has already run and set _canChange to true, so the
            // assignment below overrides it.
            PropertyEditor = new CAEXHeaderEditor(caexObject, Expansions, () => IsEnabled);
            _canChange = false;
        }

        public override bool IsEnabled
        {
            // A null ActiveLibrary makes the comparison false. The editor is therefore disabled
            // when no library is active or the active one is read-only, whatever the stored base
            // value.
            get => base.IsEnabled && ActiveLibrary?.IsReadonly == false;

            set
            {
                base.IsEnabled = value;
            }
        }

        public override string DisplayName
        {
            get
            {
                // A file object shown by the editor is labelled "File - Header" instead of the
                // base name.
                if (PropertyEditor?.CAEXObject is CAEXFileType)
                    return "File - Header";
                return base.DisplayName;
            }
        }
    }
}
