/*
 * Models a named entry in a shared ordered list, with an optional action on a CAEXDocument;
 * selecting an entry also selects every entry before it.
 */
using System.Collections.Generic;
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.Items;

public class ItemBrowserViewModel : ViewModelBase
{
    internal IList<ItemBrowserViewModel> ItemsList { get; }

    public ItemBrowserViewModel(IList<ItemBrowserViewModel> items, string name)
    {
        ItemsList = items;
        Name = name;
    }

    private bool _isSelected;

    public System.Action<CAEXDocument>? Action { get; internal set; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            if(_isSelected == value)
            {
                return;
            }

            _isSelected = value;
            // Selecting cascades backward: in [A, B, C], selecting C sets B, which sets A; index 0
            // stops it, and deselecting does not cascade.
            if (IsSelected == true)
            {
                var ind = ItemsList.IndexOf(this);
                if (ind > 0)
                {
                    ItemsList[ind - 1].IsSelected = true;
                }
            }
            RaisePropertyChanged(nameof(IsSelected));
        }
    }

    public string Name { get; }
}
