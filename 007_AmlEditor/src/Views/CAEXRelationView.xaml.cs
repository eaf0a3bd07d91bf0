/*
 * Relation property pane with its own CAEXRelationEditorViewModel. For an internal link, Select
 * expands that link's editor and selects its row in the InternalLinksToElement list once the
 * dispatcher reaches Background priority. Selecting a grid row whose text matches a partner
 * element or interface, a class path, an ID or a master, or whose value is a nested editor, moves
 * the main view model to the referenced CAEX object. Reactive mode is suspended during this, and
 * restored afterwards whether or not a target was found.
 */
using System.Linq;
using System.Windows.Threading;
using Infragistics.Controls.Editors;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Editor.ViewModels.PropertyEditor;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaktionslogik für CAEXRelationView.xaml
    /// </summary>
    public partial class CAEXRelationView
    {
        /// <summary>
        /// Created here and owned by this pane; the handlers toggle its IsReactive and read its
        /// PropertyEditor.
        /// </summary>
        private readonly ViewModels.EditorViewModels.CAEXRelationEditorViewModel _vm;

        public CAEXRelationView()
        {
            InitializeComponent();
            Init(_vm = new ViewModels.EditorViewModels.CAEXRelationEditorViewModel(ViewModels.MainViewModel.Instance));
            Editor.PropertyGrid.SelectedItemChanged += PropertyGrid_SelectedItemChanged;
        }

        internal override void Select(CAEXObject caexObject)
        {
            base.Select(caexObject);
            if (caexObject is InternalLinkType il)
            {
                // This is deferred to Background priority, after pending layout and binding work.
                Dispatcher?.BeginInvoke(DispatcherPriority.Background, new System.Action(() =>
                {
                    // A null PropertyEditor passes this cast and stops the lookup on the next
                    // line.
                    var vm = (CAEXRelationEditor)_vm.PropertyEditor;
                    if (vm == null) return;
                    var prop = Editor.PropertyGrid.FindPropertyItem(vm, "InternalLinksToElement");
                    // ignore if there is no internal link
                    if (prop == null || prop.HasChildren == false) return;
                    if (!(PropertyEditor.SourceObject(prop) is CAEXRelationEditor rvm)) return;
                    // The link's editor entry is found by comparing the wrapped CAEX object with
                    // the selected link.
                    CAEXInternalLinkEditor subVm = rvm.InternalLinksToElement.FirstOrDefault(el => Equals(el.CAEXObject, il));
                    if (subVm == null)
                        return;
                    var index = rvm.InternalLinksToElement.IndexOf(subVm);
                    var i = 0;
                    // The link's entry is expanded before its row is selected, so that its details
                    // become visible.
                    subVm.IsExpanded = true;
                    // For example, with the link at index 1, only the second child row is selected
                    // and the rest are cleared; this assumes the rows follow the collection order.
                    foreach (PropertyGridPropertyItem pi in prop.Children)
                        pi.IsSelected = index == i++;
                }));
            }
        }

        private void PropertyGrid_SelectedItemChanged(object sender,
          SelectedItemChangedEventArgs e)
        {
            // Empty selections and category headers return before reactive mode is touched, so
            // nothing needs restoring for them.
            if (e.NewSelectedItem is null or PropertyGridCategoryItem) return;
            var changedMode = false;
            // changedMode remembers whether reactive mode was on, so only a mode that this handler
            // switched off is switched back on.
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
                    // A jump needs both the matching property name and a value equal to the
                    // editor's current string.
                    if (val as string == ie.PartnerElementA && prop.PropertyName == "PartnerElementA")
                    {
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
                        // The path is resolved within the reference's own document; with no match,
                        // the handler falls through to the restore at the end.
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
                        // The ID is looked up in the same document, and a miss falls through in
                        // the same way.
                        var one = ServiceLocator.QueryService.FindByID(vm2.CAEXObject.CAEXDocument(), val as string, true);
                        if (one != null)
                        {
                            SelectAndReset(one, changedMode);
                            return;
                        }
                    }
                }
                else if (PropertyEditor.SourceObject(prop) is CAEXRelationEditor ve && val is string)
                {
                    if (val as string == ve.Master
                        && prop.PropertyName == "Master")
                    {
                        // The master comes from the mirror relation itself, not from a lookup of
                        // its text.
                        var one = ((IMirror)ve.CAEXObject).Master;
                        if (one != null)
                        {
                            SelectAndReset(one, changedMode);
                            return;
                        }
                    }
                }
                else if (prop.Value is CAEXPropertyEditor svm)
                {
                    if (svm.CAEXObject != null)
                    { SelectAndReset(svm.CAEXObject, changedMode); return; }
                }
            }
            // No navigation took place, so reactive mode is restored here if it was suspended.
            if (changedMode)
                _vm.IsReactive = true;
        }

        private void SelectAndReset(ICAEXWrapper caex, bool changedMode)
        {
            // notify follows changedMode, so the main view model is only notified when this
            // handler suspended reactive mode.
            ViewModels.MainViewModel.Instance.Select(caex, false, notify: changedMode);
            if (changedMode)
                _vm.IsReactive = true;
        }
    }
}
