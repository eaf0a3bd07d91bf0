/*
 * Property pane for internal links, built on the main view model's shared InternalLinksViewModel.
 * When an internal link is selected elsewhere, Select finds that link's row in the
 * InternalLinksToElement list and selects it, later on the dispatcher. When the user selects a
 * grid row that names a partner, class path, ID or master, or that holds a nested editor, the
 * handler resolves the referenced CAEX object and selects it in the main view model. Reactive mode
 * is switched off while it does this and is restored afterwards.
 */
using System.Linq;
using Infragistics.Controls.Editors;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using System.Windows.Threading;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.Services;
using System;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaktionslogik für CAEXInternalLinksView.xaml
    /// </summary>
    public partial class CAEXInternalLinksView
    {
        /// <summary>
        /// Shared view model also passed to Init; the handlers read its PropertyEditor and toggle
        /// its IsReactive.
        /// </summary>
        private readonly ViewModels.EditorViewModels.CAEXInternalLinkEditorViewModel _vm;

        public CAEXInternalLinksView()
        {
            InitializeComponent();
            Init(_vm = ViewModels.MainViewModel.Instance.InternalLinksViewModel);
            Editor.PropertyGrid.SelectedItemChanged += PropertyGrid_SelectedItemChanged;
        }

        internal override void Select(CAEXObject caexObject)
        {
            base.Select(caexObject);
            if (caexObject is InternalLinkType il)
            {
                // Queued at Background priority, so it runs after pending layout and binding work
                // rather than during the selection call.
                Dispatcher?.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    // A null PropertyEditor passes this cast and ends the lookup on the next line.
                    var vm = (CAEXRelationEditor)_vm.PropertyEditor;
                    if (vm == null) return;
                    var prop = Editor.PropertyGrid.FindPropertyItem(vm, "InternalLinksToElement");
                    // ignore if there is no internal link
                    if (prop == null || prop.HasChildren == false) return;
                    if (!(PropertyEditor.SourceObject(prop) is CAEXRelationEditor rvm)) return;
                    // Matches by the wrapped CAEX object, so this finds the editor entry for the
                    // very link that was selected.
                    CAEXInternalLinkEditor subVm = rvm.InternalLinksToElement.FirstOrDefault(el => Equals(el.CAEXObject, il));
                    if (subVm == null)
                        return;
                    // Child rows are taken to follow the collection order. For example, if the
                    // link is third, index is 2 and only the third child row ends up selected;
                    // every other row is deselected.
                    var index = rvm.InternalLinksToElement.IndexOf(subVm);
                    var i = 0;
                    foreach (PropertyGridPropertyItem pi in prop.Children)
                        pi.IsSelected = index == i++;
                }));
            }
        }

        /// <summary>
        /// Navigates from a selected grid value to the CAEX object it refers to. Each branch checks
        /// both the property name and that the shown value still equals the editor's current
        /// string. This way, a different row that happens to hold the same text does not trigger a
        /// jump.
        /// </summary>
        private void PropertyGrid_SelectedItemChanged(object sender,
          SelectedItemChangedEventArgs e)
        {
            // changedMode records whether this handler turned reactive mode off, so that only in
            // that case is it turned back on.
            var changedMode = false;
            if (_vm.IsReactive)
            {
                _vm.IsReactive = false;
                changedMode = true;
            }
            if (e.NewSelectedItem is PropertyGridPropertyItem prop)
            {
                var val = prop.Value;

                if (PropertyEditor.SourceObject(prop) is CAEXInternalLinkEditor ie
                    && val is string)
                {
                    if (val as string == ie.PartnerElementA && prop.PropertyName == "PartnerElementA")
                    {
                        // The partner strings belong to an InternalLinkType, so the wrapped object
                        // is cast to it to get the resolved partner element.
                        SelectAndReset(((InternalLinkType)ie.CAEXObject).ASystemUnitClass, changedMode);
                        return;
                    }
                    if (val as string == ie.PartnerElementB && prop.PropertyName == "PartnerElementB")
                    {
                        SelectAndReset(((InternalLinkType)ie.CAEXObject).BSystemUnitClass, changedMode);
                        return;
                    }
                    if (val as string == ie.PartnerInterfaceA && prop.PropertyName == "PartnerInterfaceA")
                    {
                        SelectAndReset(((InternalLinkType)ie.CAEXObject).AInterface, changedMode);
                        return;
                    }
                    if (val as string == ie.PartnerInterfaceB && prop.PropertyName == "PartnerInterfaceB")
                    {
                        SelectAndReset(((InternalLinkType)ie.CAEXObject).BInterface, changedMode);
                        return;
                    }
                }
                else if (PropertyEditor.SourceObject(prop) is CAEXClassReferenceEditor vm && val is string)
                {
                    if (val as string == vm.Path
                        && prop.PropertyName == "Path")
                    {
                        // Resolves the path within the class reference's own document. If no match
                        // is found, the handler falls through to the restore at the end.
                        var one = ServiceLocator.QueryService.FindByPath(vm.CAEXObject.CAEXDocument(), val as string, true);
                        if (one != null)
                        {
                            SelectAndReset(one, changedMode);
                            return;
                        }
                    }
                }
                else if (PropertyEditor.SourceObject(prop) is CAEXObjectEditor vm2 && val is string)
                {
                    if (val as string == vm2.ID
                        && prop.PropertyName == "ID")
                    {
                        // Looks up the ID in the same document; if it is not found, the handler
                        // falls through in the same way.
                        var one = ServiceLocator.QueryService.FindByID(vm2.CAEXObject.CAEXDocument(), val as string, true);
                        if (one != null)
                        {
                            SelectAndReset(one, changedMode);
                            return;
                        }
                    }
                } else if (PropertyEditor.SourceObject(prop) is CAEXRelationEditor ve && val is string)
                {
                    if (val as string == ve.Master
                        && prop.PropertyName == "Master")
                    {
                        // The master object is taken from the mirror relation, not looked up by
                        // its text.
                        var one = ((IMirror)ve.CAEXObject).Master;
                        if (one != null)
                        {
                            SelectAndReset(one, changedMode);
                            return;
                        }
                    }
                } else if (prop.Value is CAEXPropertyEditor svm)
                {
                    if (svm.CAEXObject != null)
                    { SelectAndReset(svm.CAEXObject, changedMode); return; }
                }
            }
            // This is reached when no branch navigated, and it restores reactive mode if the
            // handler turned it off.
            if (changedMode)
                _vm.IsReactive = true;
        }

        /// <summary>
        /// Selects the object in the main view model with notification off, then restores reactive
        /// mode only if the caller suspended it.
        /// </summary>
        private void SelectAndReset(ICAEXWrapper caex, bool changedMode)
        {
            ViewModels.MainViewModel.Instance.Select(caex, false, notify: false);
            if (changedMode)
                _vm.IsReactive = true;
        }
    }
}
