/*
 * Plain user control whose code-behind only builds its XAML-defined content.
 */
using System.Windows.Controls;

namespace Aml.Editor.Views.Dialogs
{
    public partial class ExternalSourceReferenceView : UserControl
    {
        public ExternalSourceReferenceView()
        {
            InitializeComponent();
        }
    }
}
