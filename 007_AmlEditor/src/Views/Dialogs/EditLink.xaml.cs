/*
 * Internal-link editing dialog that keeps its InternalLinkEditorViewModel so it can reset it when
 * the window closes.
 */
using System;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Toolkit;

namespace Aml.Editor.Views.Dialogs
{
    // <summary>
    // Interaction logic for EditLink.xaml
    // </summary>
    public partial class EditLink : DialogWindow
    {
        InternalLinkEditorViewModel _vm;
        public EditLink(InternalLinkEditorViewModel viewModel)
            : base(viewModel)
        {
            this._vm = viewModel;
            this.InitializeComponent();
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            this._vm.Reset();
            // Clearing the field after Reset leaves the closed window with no reference to the
            // view model.
            this._vm = null;
        }

    }
}
