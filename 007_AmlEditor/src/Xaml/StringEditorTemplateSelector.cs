/*
 * Picks the editing template for a string-oriented property-grid row from the row's property name.
 * The item is either a selector context, which also supplies a fallback edit template, or a bare
 * property item. Read-only rows get a read-only template, and the two partner-interface names get
 * a drop-enabled variant. Known names map to dedicated templates. In the remaining cases, a
 * container part row pointing to a library part gets a resettable editor, other string rows get a
 * validating editor, and everything else gets the context's template or the base choice.
 */
using System.Windows;
using System.Windows.Controls;
using Infragistics.Controls.Editors;
using Aml.Engine;
using System.Xml.Schema;
using System.IO;
using Aml.Engine.AmlObjects;
using Aml.Editor.Util;
using Aml.Editor.ViewModels.PropertyEditor;
using System;
using Aml.Editor.Views.Dialogs;
using Aml.Editor.ViewModels;

namespace Aml.Editor.Xaml
{
    public class StringEditorTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ContainerFileEditorTemplate { get; set; }
        public DataTemplate ElementSelectionTemplate { get; set; }
        public DataTemplate StringValidationTemplate { get; set; }
        public DataTemplate UnitEditorTemplate { get; set; }
        public DataTemplate IDEditorTemplate { get; set; }
        public DataTemplate PartEditorTemplate { get; set; }
        public DataTemplate PathEditorTemplate { get; set; }
        public DataTemplate PartFileEditorTemplate { get; set; }
        public DataTemplate ReadOnlyTemplate { get; set; }
        public DataTemplate StringEditorTemplateReset { get; set; }
        public DataTemplate ReadOnlyTextDropStyle { get; set; }
        public DataTemplate InputValidationTextBoxWithDropStyle { get; set; }

        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            PropertyGridPropertyItem propertyItem;

            var context = item as PropertyGridTemplateSelectorContext;
            if (null == context)
            {
                var notContext = item as PropertyGridPropertyItem;
                if (null != notContext)
                {
                    // A bare property item has no context, so the later fallback to
                    // context.EditTemplate is skipped for it.
                    context = null;
                    propertyItem = notContext;
                }
                else
                    return base.SelectTemplate(item, container);
            }
            else
                propertyItem = context.PropertyItem;

            // The source object is needed only in the default branch, to detect container part
            // collections.
            var attribute = Views.PropertyEditor.SourceObject(propertyItem);

            if (propertyItem.IsReadOnly)
            {
                switch (propertyItem.PropertyName)
                {
                    // Partner interface names keep the drop-enabled read-only look whether or not
                    // the row is read-only.
                    case "PartnerInterfaceA":
                    case "PartnerInterfaceB":
                        return this.ReadOnlyTextDropStyle;
                    default:
                        return this.ReadOnlyTemplate;
                }
            }

            switch (propertyItem.PropertyName)
            {
                case "ID":
                    return this.IDEditorTemplate;
                case "Unit":
                    return this.UnitEditorTemplate;
                case "SystemUnitAttributeName":
                case "SystemUnitInterfaceName":
                case "SystemUnitInterfaceID":
                case "RoleAttributeName":
                case "RoleInterfaceName":
                case "RoleInterfaceID":
                    return this.ElementSelectionTemplate;
                case "RefBaseSystemUnitPath":
                case "RefAttributeType":
                case "RefRoleClassPath":
                case "RefBaseClassPath":
                case "RefBaseRoleClassPath":
                    return this.InputValidationTextBoxWithDropStyle;
                case "PartnerInterfaceA":
                case "PartnerInterfaceB":
                    return this.ReadOnlyTextDropStyle;
                case "PartURI":
                    return PartFileEditorTemplate;
                case "ExtractionDirectory":
                    return PartEditorTemplate;
                case "ContainerFilename":
                    return ContainerFileEditorTemplate;
                case "Path":
                    return PathEditorTemplate;
                default:
                    // The name minus its first character is parsed as an index into the
                    // collection, e.g. "x2" gives index 2; a name that does not parse goes
                    // straight to the string check.
                    var containerPart = attribute as AMLContainerPartURLCollection;
                    Int32 index;
                    if (containerPart != null && Int32.TryParse((propertyItem.PropertyName.Substring(1)), out index))
                    {

                        AMLContainerPartEditor part;
                        // A URL missing from the editor's parts, or a part with another
                        // relationship type, falls through to the string check.
                        if (containerPart.AMLContainerEditor.AMLContainerParts.TryGetValue(containerPart[index], out part))
                        {
                            if (part.RelationsShipType == AutomationMLContainer.RelationshipType.Library)
                            {
                                return this.StringEditorTemplateReset;
                            }
                        }
                    }
                    // Any other string-typed property gets the validating editor before the
                    // context's own template is considered.
                    if (propertyItem.PropertyType == typeof(string))
                    {
                        return this.StringValidationTemplate;
                    }

                    // context is null for bare property items, so they go straight to the base
                    // selector.
                    var editTemplate = context?.EditTemplate;
                    if (editTemplate != null)
                        return editTemplate;
                    return base.SelectTemplate(item, container);
            }

	    }


    }
}
