/*
 * Dialog whose code only loads its XAML and passes its OutsourceLibraryViewModel to the
 * DialogWindow base constructor.
 */
using System.Windows;
using System.Windows.Controls;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.ViewModels.Dialogs;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for OutsourceLibraryView.xaml
    /// </summary>
    public partial class OutsourceLibraryView : DialogWindow
    {
        public OutsourceLibraryView(OutsourceLibraryViewModel outsourceLibraryViewModel) : base(outsourceLibraryViewModel)
        {
            this.InitializeComponent();
        }
    }
}
