/*
 * Reference navigation window that passes its ReferenceNavigationViewModel to the DialogWindow
 * base class and otherwise only loads its XAML.
 */
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ReferenceNavigation.xaml
    /// </summary>
    public partial class ReferenceNavigation : DialogWindow
    {
        #region Constructors

        public ReferenceNavigation(ReferenceNavigationViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }


        #endregion
    }
}
