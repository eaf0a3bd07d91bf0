/*
 * Dialog state for picking one name from a copied list, with the first entry preselected; an empty
 * sequence makes the constructor throw at NameList[0].
 */
using Aml.Editor.ViewModels.CAEXEditors;

namespace Aml.Editor.ViewModels.Dialogs
{
    public class ListSelectionViewModel : DialogViewModel
    {
        string _selected;

        public ListSelectionViewModel(IEnumerable<string> nameList)
        {
            NameList = new List<string>(nameList);
            Selected = NameList[0];

        }
        public List<string> NameList { get; set; }
        public string Selected { get => _selected; set => Set(ref _selected, value); }
    }
}
