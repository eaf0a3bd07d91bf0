/*
 * Code-behind for a WPF user control; its constructor only calls InitializeComponent, so layout
 * and bindings all come from the markup.
 */
using System.Windows;
using System.Windows.Controls;
using Aml.Editor.ViewModels;

namespace Aml.Editor.Views.Controls
{
    /// <summary>
    /// Interaction logic for SigningCtrl.xaml
    /// </summary>
    public partial class SigningCtrl : UserControl
    {
        public SigningCtrl()
        {
            this.InitializeComponent();
        }
    }
}
