/*
 * Drives a dialog that creates, browses, reverses and deletes internal links on one marked
 * external interface. The constructor marks the interface node and listens to its tree: picking
 * another interface creates a link inside a transaction, and tree updates reload the link list and
 * close the dialog if the marked interface was deleted. _linksOfInterface holds the links touching
 * the marked interface and _currentLink the one shown, from which SetCurrent fills the A and B
 * ends, the name and the adorner selection. Reset or CloseCommandExecute detaches the tree
 * handlers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Aml.Engine.CAEX;
using Aml.Editor.Plugin.Contracts;
using Aml.Toolkit.ViewModel;
using Aml.Editor.Logger;
using Aml.Engine.Services;

namespace Aml.Editor.ViewModels.CAEXEditors;

public class InternalLinkEditorViewModel : DialogViewModel
{
    private readonly AMLNodeViewModel _externalInterfaceNode;
    private ExternalInterfaceType _aInterface;
    private ExternalInterfaceType _bInterface;
    private InternalLinkType _currentLink;
    private List<InternalLinkType> _linksOfInterface;
    private string _name;
    private string _information;
    private readonly ExternalInterfaceType _markedInterface;
    private bool _selectBInterface;
    private bool _selectAInterface;
    /// <summary>
    /// New links keep the unique-name service active unless the user clears this.
    /// </summary>
    private bool _makeUnique = true;

    /// <param name="externalInterfaceNode">Interface Node to create a link from</param>
    public InternalLinkEditorViewModel(AMLNodeViewModel externalInterfaceNode, bool edit = false)
    {
        _externalInterfaceNode = externalInterfaceNode;
        _externalInterfaceNode.IsMarked = true;
        _externalInterfaceNode.Tree.SelectionChanged += SourceTreeSelectionChanged;
        _externalInterfaceNode.Tree.TreeUpdated += SourceTreeUpdated;

        _markedInterface = _externalInterfaceNode.CAEXObject as ExternalInterfaceType;
            
        GotoNextCmd = new(GotoNextExecute, GotoNextCanExecute);
        GotoPreviousCmd = new(GotoPreviousExecute, GotoPreviousCanExecute);
        SwapDirectionCmd = new(SwapDirectionExecute, SwapDirectionCanExecute);
        DeleteLinkCmd = new(DeleteLinkExecute, DeleteLinkCanExecute);

        // Loads the link list before a current link is chosen; without compareWithExisting it
        // never reads the still-null previous list.
        UpdateLinks();

        if (edit)
        {
            // In edit mode the first existing link, or none when the list is empty, becomes
            // current.
            SetCurrent(_linksOfInterface.FirstOrDefault());
        }
        else
        {
            // Otherwise no link is current and the marked interface becomes the A end, so the next
            // tree selection supplies the B end.
            SetSelections();
        }
    }

    internal void Reset()
    {
        // Detaches the same handlers the constructor attached and clears the mark on the node.
        _externalInterfaceNode.Tree.SelectionChanged -= SourceTreeSelectionChanged;
        _externalInterfaceNode.Tree.TreeUpdated -= SourceTreeUpdated;
        _externalInterfaceNode.IsMarked = false;
    }

    protected override void CloseCommandExecute(object parameter)
    {
        base.CloseCommandExecute(parameter);
        // The handlers are removed so later tree selections no longer create links through this
        // dialog.
        _externalInterfaceNode.Tree.SelectionChanged -= SourceTreeSelectionChanged;
        _externalInterfaceNode.Tree.TreeUpdated -= SourceTreeUpdated;
    }

    #region public Properties

    public string AElement => _aElement?.Name;
    public string AInterface => _aInterface?.Name;
    public string BElement => _bElement?.Name;
    public string BInterface => _bInterface?.Name;

    public RelayCommand<object> DeleteLinkCmd { get; }

    public RelayCommand<object> GotoNextCmd { get; }

    public RelayCommand<object> GotoPreviousCmd { get; }

    public bool MakeUnique
    {
        get { return _makeUnique; }
        set { Set(ref _makeUnique, value); }
    }

    public string Name
    {
        get => _name;
        set => Set(ref _name, value);
    }

    public RelayCommand<object> SwapDirectionCmd { get; }

    #endregion

    #region Command Methods

    /// <summary>
    /// Null when the interface has no associated object or it is not a SystemUnitClassType, which
    /// leaves AElement or BElement null.
    /// </summary>
    SystemUnitClassType _aElement => _aInterface?.AssociatedObject as SystemUnitClassType;
    SystemUnitClassType _bElement => _bInterface?.AssociatedObject as SystemUnitClassType;

    private bool DeleteLinkCanExecute(object args)
    {
        return _currentLink != null;
    }

    private void DeleteLinkExecute(object args)
    {
        // After removal the list is reloaded and the first remaining link, or none, becomes
        // current.
        _currentLink.Remove();
        UpdateLinks();
        SetCurrent(_linksOfInterface.FirstOrDefault());
        Information = string.Empty;
    }

    private bool GotoNextCanExecute(object args)
    {
        if (_currentLink == null) return false;
        // With three links and the current one at index 2, 2 >= 2 disables Next; Previous is
        // disabled at index 0 the same way.
        var isAtLastLink = _linksOfInterface.IndexOf(_currentLink) >= _linksOfInterface.Count - 1;
        return !isAtLastLink;
    }

    private void GotoNextExecute(object args)
    {
        var i = _linksOfInterface.IndexOf(_currentLink);
        Information = string.Empty;
        SetCurrent(_linksOfInterface[i + 1]);
    }

    private bool GotoPreviousCanExecute(object args)
    {
        if (_currentLink == null) return false;
        var isAtFirstLink = _linksOfInterface.IndexOf(_currentLink) <= 0;
        return !isAtFirstLink;
    }

    private void GotoPreviousExecute(object args)
    {
        Information = string.Empty;
        var i = _linksOfInterface.IndexOf(_currentLink);
        SetCurrent(_linksOfInterface[i - 1]);
    }

    private void NotifyUpdate()
    {
        RaisePropertyChanged(nameof(Name));
        RaisePropertyChanged(nameof(AElement));
        RaisePropertyChanged(nameof(BElement));
        RaisePropertyChanged(nameof(AInterface));
        RaisePropertyChanged(nameof(BInterface));
        // Makes WPF re-query the CanExecute methods, whose results depend on _currentLink and the
        // list.
        CommandManager.InvalidateRequerySuggested();
    }

    private void SetCurrent(InternalLinkType internalLinkType, AMLNodeViewModel selectedNode = null)
    {
        _currentLink = internalLinkType;
        // SetSelections decides which end the user picks next; the lines below then overwrite both
        // ends from the link, or set only A from the marked node when there is no link.
        SetSelections();

        _aInterface = _currentLink?.AInterface ?? _externalInterfaceNode.CAEXObject as ExternalInterfaceType;
        _bInterface = _currentLink?.BInterface;

        Name = _currentLink?.Name;

        SelectLink(selectedNode);
            
        NotifyUpdate();
    }

    private void SetSelections()
    {
        // The marked interface counts as the A side unless the current link holds it as B; the
        // user is then asked to pick the opposite end.
        if (_currentLink == null || _currentLink.AInterface.Equals(_markedInterface))
        {
            _aInterface = _markedInterface;
            SelectAInterface = false;
            SelectBInterface = true;
        }
        else
        {
            _bInterface = _markedInterface;
            SelectBInterface = false;
            SelectAInterface = true;
        }
    }

    public bool SelectBInterface
    {
        get => _selectBInterface;
        set => Set(ref _selectBInterface, value);
    }

    public bool SelectAInterface
    {
        get => _selectAInterface;
        set => Set(ref _selectAInterface, value);
    }

    private void SelectLink(AMLNodeViewModel selectedNode = null)
    {
        if(_currentLink != null)
        {
            // Both actions are queued on the UI dispatcher and run after the current work; the
            // adorner is redrawn first when a node was just picked, then the link is selected, and
            // a layout update follows as a separate queued step.
            MainViewModel.Instance.View?.Dispatcher.BeginInvoke(() =>
            {
                var linkAdorner = _externalInterfaceNode.Tree?.AmlTreeView?.InternalLinksAdorner;

                if (selectedNode != null)
                {
                    linkAdorner?.InvalidateVisual();
                }

                linkAdorner?.SelectInternalLink(_currentLink);
            });
            MainViewModel.Instance.View?.Dispatcher.BeginInvoke(() =>
            {
                var linkAdorner = _externalInterfaceNode.Tree?.AmlTreeView?.InternalLinksAdorner;
                linkAdorner?.UpdateLayout();
            });
        }
    }

    public string Information
    {
        get => _information;
        set => Set(ref _information, value);
    }
    private void SourceTreeSelectionChanged(object sender, AmlNodeEventArgs nodeEvents)
    {
        // The marked interface is passed as the A argument when the user picks the B end, and as B
        // otherwise, so Restrictions checks the direction that would be created.
        string errorMessage = null;
        Information = string.Empty;

        // A selection that is not an interface, or that Restrictions rejects against the marked
        // interface, only shows the message and creates no link.
        if (nodeEvents.Source?.CAEXObject is not ExternalInterfaceType selectedInterface 
            || !(SelectBInterface
                ? Restrictions.CanLinkInterfaces(_markedInterface, selectedInterface, out errorMessage)
                : Restrictions.CanLinkInterfaces(selectedInterface, _markedInterface, out errorMessage)))
        {
            // errorMessage stays null when the selection is not an interface, so Information is
            // then cleared.
            Information = errorMessage;
            return;
        }
        if (SelectBInterface)
        {
            _bInterface = selectedInterface;
        }
        else
        {
            _aInterface = selectedInterface;
        }

        // Creation runs in one transaction; the unique-name service is suspended only when
        // MakeUnique is off, while Resume below is called in both cases.
        MainViewModel.BeginTransaction("Add Internal Link");
        if (!MakeUnique)
        {
            MainViewModel.UniqueNameService.Suspend();
        }
        // A null Name falls back to "Link".
        var l = InternalLinkType.New_InternalLink(_aInterface, _bInterface, Name??"Link");
        UpdateLinks();
        // Passing the tree node makes SelectLink redraw the adorner before selecting the new link.
        SetCurrent(l, nodeEvents.Source);
        MainViewModel.UniqueNameService.Resume();
        MainViewModel.EndTransaction();
    }

    private void SourceTreeUpdated(object sender, AmlNodeEventArgs e)
    {
        // After closing, the link list is still reloaded and compared.
        if (_markedInterface.IsDeleted)
        {
            CloseCommand.Execute(null);
        }
        UpdateLinks(true);
        NotifyUpdate();
    }

    private bool SwapDirectionCanExecute(object args)
    {
        return _currentLink != null;
    }

    private void SwapDirectionExecute(object args)
    {
        _currentLink.Remove();
        // Reversing recreates the link with the ends exchanged and the same name; SetCurrent then
        // moves the marked interface to the side it now occupies.
        var l = InternalLinkType.New_InternalLink(_bInterface, _aInterface, Name);
        UpdateLinks();
        SetCurrent(l);
        Information = string.Empty;
    }

    private void UpdateLinks(bool compareWithExisting = false)
    { 
        // Queries every internal link that has the marked interface as one of its ends.
        var links = Engine.Services.ServiceLocator.QueryService.InternalLinksToInterface(_markedInterface).ToList();
        if (compareWithExisting)
        {
            // A changed list resets the current link to its first entry; an unchanged list only
            // reapplies the adorner selection.
            if (!links.SequenceEqual(_linksOfInterface))
            {
                SetCurrent(links.FirstOrDefault());
            }
            else
            {
                SelectLink();
            }
        }
        // The field is replaced only after the comparison, so SetCurrent above runs while it still
        // holds the old list.
        _linksOfInterface = links;
        CommandManager.InvalidateRequerySuggested();
    }

    #endregion
}
