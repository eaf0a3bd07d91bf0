/*
 * Provides one shared properties view whose header editor view model has no owner; it is created
 * once by the static constructor.
 */
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.EditorViewModels;

namespace Aml.Editor.Views
{
    /// <summary>
    /// Interaction logic for DummyPropertiesView.xaml
    /// </summary>
    public partial class DummyPropertiesView : CAEXPropertiesView
    {
        static DummyPropertiesView()
        {
            Instance = new DummyPropertiesView();
        }

        public DummyPropertiesView() : base()
        {
            this.InitializeComponent();
            // The view model receives null where other header editors receive the main view model.
            this.Init(new CAEXHeaderEditorViewModel(null));
        }

        public static DummyPropertiesView Instance { get; }
    }
}
