/*
 * Code-behind for a WPF control whose constructor only loads its markup through
 * InitializeComponent.
 */
using Aml.Editor.ViewModels;
using System.Windows;
using System.Windows.Threading;

namespace Aml.Editor.Views.Controls
{
    public partial class EditVersionCtrl
    {
        public EditVersionCtrl()
        {
            InitializeComponent();
        }
    }
}
