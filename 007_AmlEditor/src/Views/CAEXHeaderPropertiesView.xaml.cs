/*
 * Binds the header property pane to a new header editor view model for the main view model; the
 * base pane's Init does the rest of the wiring.
 */
using Aml.Engine.Services;
using Aml.Editor.ViewModels;
using System.ComponentModel;
using Aml.Editor.ViewModels.EditorViewModels;
using System.Windows;
using Aml.Editor.ViewModels.PropertyEditor;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaktionslogik für CAEXHeaderPropertiesView.xaml
    /// </summary>
    public partial class CAEXHeaderPropertiesView
    {

        public CAEXHeaderPropertiesView()
        {
            InitializeComponent();
            Init(new CAEXHeaderEditorViewModel(MainViewModel.Instance));
        }
    }
}
