/*
 * A dialog that shows the class tree of the view model it is given, using the shared dialog base
 * setup.
 */
using System.Windows;
using System.Windows.Controls;
using Aml.Engine.CAEX;
using Aml.Editor.ViewModels.Dialogs.ClassCatalog;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for ClassTree.xaml
    /// </summary>
    public partial class ClassTree : DialogWindow
    {
        public ClassTree(ClassTreeViewModel viewModel) : base(viewModel)
        {
            InitializeComponent();
        }
    }
}
