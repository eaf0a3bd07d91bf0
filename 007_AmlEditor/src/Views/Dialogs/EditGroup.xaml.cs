/*
 * Group-editing dialog that connects its GroupEditorViewModel to the GroupList control and resets
 * that view model when the window closes.
 */
using System;
using System.Windows.Controls;
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for EditGroup.xaml
    // </summary>
    public partial class EditGroup : DialogWindow
    {
        GroupEditorViewModel _vm;
        public EditGroup(GroupEditorViewModel viewModel)
            : base(viewModel)
        {
            _vm = viewModel;
            this.InitializeComponent();
            // GroupList exists only after InitializeComponent, so this assignment must come after
            // it.
            this._vm.GroupTree.View = this.GroupList;
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this._vm.Reset();
            this._vm = null;
        }
    }
}
