namespace Aml.Editor.ViewModels.EditorViewModels
{
    /// <summary>
    /// A role class collection offered for import. Unlike a library, it always follows the
    /// collection's merge state when it has dependencies (see
    /// CAEXCollectionSelectionViewModel.ChangeMerge).
    /// </summary>
    public class RoleClassElementSelectionViewModel : CAEXObjectSelectionViewModel
    {
    }
}
