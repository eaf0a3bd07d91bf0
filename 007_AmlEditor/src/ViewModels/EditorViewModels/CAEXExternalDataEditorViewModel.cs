/*
 * Holds the attachment mode for external data references as three mutually exclusive flags, and
 * registers itself as the main view-model's ExternalDataViewModel on construction. Choosing a mode
 * only re-announces DisplayName, which reads "CAEXFile" in the all-files mode and the fixed name
 * otherwise.
 */
using Aml.Editor.MVVMBase;
using Aml.Engine.CAEX;

namespace Aml.Editor.ViewModels.EditorViewModels;

public class CAEXExternalDataEditorViewModel : ViewModelBase
{
    private bool _attachedToAll;
    private bool _attachedToDescendants;
    private bool _attachedToSelf;
    private bool _noAttachements;

    public CAEXExternalDataEditorViewModel()
    {
        Name = "External Data References";
        MainViewModel.Instance.ExternalDataViewModel = this;
        // Starts in the no-attachment state, with all three mode flags false.
        NoAttachements = true;
    }

    private void MakeAttachement(ICAEXWrapper? caex)
    {
        RaisePropertyChanged("DisplayName");
    }

    public bool AttachedToAll
    {
        get => _attachedToAll;
        set
        {
            if (_attachedToAll == value)
                return;
            _attachedToAll = value;
            // Turning one mode on clears the other two backing fields directly, so no change
            // notification is raised for them. Turning a mode off can leave all three false.
            if (_attachedToAll)
            {
                _attachedToDescendants = false;
                _attachedToSelf = false;
                MakeAttachement(null);
            }
            RaisePropertyChanged("AttachedToAll");
        }
    }

    public bool AttachedToDescendants
    {
        get => _attachedToDescendants;
        set
        {
            if (_attachedToDescendants == value)
                return;
            _attachedToDescendants = value;
            if (_attachedToDescendants)
            {
                _attachedToAll = false;
                _attachedToSelf = false;
                MakeAttachement(null);
            }
            RaisePropertyChanged("AttachedToDescendants");
        }
    }

    public bool AttachedToSelf
    {
        get => _attachedToSelf;
        set
        {
            if (_attachedToSelf == value)
                return;
            _attachedToSelf = value;
            if (_attachedToSelf)
            {
                _attachedToAll = false;
                _attachedToDescendants = false;
                MakeAttachement(null);
            }
            RaisePropertyChanged(nameof(AttachedToSelf));
        }
    }

    public string DisplayName => AttachedToAll ? "CAEXFile" : Name;

    public static bool HasFieldChooser => false;

    public string Name { get; }

    public bool NoAttachements
    {
        get => _noAttachements;
        set
        {
            // The value is stored without raising a notification, and nothing here links it to the
            // three attachment flags.
            if (_noAttachements.Equals(value))
                return;
            _noAttachements = value;
        }
    }
}
