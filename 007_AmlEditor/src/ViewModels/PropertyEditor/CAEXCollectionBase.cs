/*
 * Base for observable collections of editor items that mirror a CAEX sequence and stay in step
 * with it in both directions. Removals made in the list are pushed to the model through
 * RemoveModelElement. CAEX change events from the global command event and the updater trigger
 * UpdateCollection or UpdateItem in the subclass. IsUpdating keeps the two directions from feeding
 * back into each other. Expansion state lives in the updater's Expansions set, keyed by owner
 * element and ExpandName.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO.Packaging;
using System.Linq;
using System.Windows.Input;
using System.Xml.Linq;
using Aml.Editor.Plugin.Contracts;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.CAEX.Extensions;
using Infragistics.Windows.Controls;

namespace Aml.Editor.ViewModels.PropertyEditor
{
	public abstract class CAEXCollectionBase<T> : ExpandableObservableCollection<T>, IChoice
    {
        private RelayCommand<object> _clearAllCommand;
        private string _expandName;
        private bool _isExpanded;

	    private bool _isMultipleChoice;

		#region ctor / dtor

		protected CAEXCollectionBase(PropertyEditorUpdater updater, IEnumerable<T> initialList)
			: base(initialList)
		{
			Updater = updater;
			
			// Both subscriptions route to the same handler; CollectionUpdateCondition decides
			// whether a given change concerns this collection.
			CaexCommand.CAEXElementChangedEvent += CaexCommand_CAEXElementChangingEvent;
			updater.Subscribe(this, CaexCommand_CAEXElementChangingEvent);
		}

		#endregion

		internal PropertyEditorUpdater Updater { get; }

        public ICommand ClearAllCommand => _clearAllCommand ?? ( _clearAllCommand = new RelayCommand<object>(ClearAllCommandExecute, ClearAllCommandCanExecute));
        
		public string ExpandName
        {
			// Falls back to Name when no separate key was set, so by default the expansion key is
			// the collection name.
			get => string.IsNullOrEmpty(_expandName) ? Name : _expandName;   
			set => _expandName = value;
		}

		public override bool IsExpanded
		{
			get
			{
				// Without an owner element there is no key for the shared set, so the local field
				// holds the state.
				if (!IsOwnerDefined)
				{
					return _isExpanded;
				}
				return Updater.Expansions.Contains((Owner, ExpandName));
			}
			set
			{
				if (IsOwnerDefined)
				{
					// Change notification is raised only when the set actually gains or loses the
					// key, so setting the same value again is silent.
					if (value)
					{
						if (!Updater.Expansions.Contains((Owner, ExpandName)))
						{
							Updater.Add((Owner, ExpandName));
							OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
						}
					}
					else
					{
						if (Updater.Expansions.Contains((Owner, ExpandName)))
						{
							Updater.Expansions.Remove((Owner, ExpandName));
							OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
						}
					}

					_isExpanded = value;
				}
				else
				{
					_isExpanded = value;
					OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsExpanded)));
				}
				
			}
		}

        public virtual bool IsEnabled => true;

        public bool IsMultipleChoice
        {
	        get => _isMultipleChoice;
	        set
	        {
		        if (_isMultipleChoice == value) return;
		        _isMultipleChoice = value;
		        OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsMultipleChoice)));
	        }
        }

        public bool IsValidator => false;
        
        public Func<string, bool> UpdateCondition { get; set; }
        
        public abstract string Name { get; }

		protected Action<T> AddModelElement { get; set; }

		protected bool IsUpdating { get; set; }

		protected virtual XElement Owner { get; set; }

		protected virtual bool IsOwnerDefined => Owner != null;

        protected Action<T> RemoveModelElement { get; set; }

        public bool CollectionUpdateCondition(string name, XElement parent)
        {
            // A change under a different owner element is rejected even when the element name
            // matches, e.g. same-named children of another element.
            if (parent != null && IsOwnerDefined && parent != Owner)
            {
                return false;
            }

            // Otherwise the change qualifies when its element name equals Name or when the
            // optional UpdateCondition accepts it.
            return name == Name || UpdateCondition != null && UpdateCondition(name);
        }

        public virtual void UpdateCollection()
        {
            
        }

        public abstract void UpdateItem();

        protected virtual void ClearAllCommandExecute(object parameter)
        {
            Clear();
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // IsUpdating blocks re-entry and makes the CAEX change handler ignore events that the
            // model removal may raise.
            if (!IsUpdating)
            {
                IsUpdating = true;
                // Only Remove actions write back to the model; adds, moves, replaces and resets
                // pass straight to the base notification.
                if (e.Action == NotifyCollectionChangedAction.Remove && e.OldItems != null)
                {
                    foreach (var element in e.OldItems)
                    {
                        RemoveModelElement((T) element);
                    }
                }
                IsUpdating = false;
            }
            base.OnCollectionChanged(e);
        }
                
        private void CaexCommand_CAEXElementChangingEvent(object sender, CAEXElementChangeEventArgs e)
        {
			if ((MainViewModel.Instance.CAEXDocument == null) || IsUpdating)
            {
                return;
            }

            // A change whose mode has none of Add, Change, Delete or Backup set is ignored.
            if ((e.ChangeMode & (CAEXElementChangeMode.Add | CAEXElementChangeMode.Change |
                                 CAEXElementChangeMode.Delete | CAEXElementChangeMode.Backup)) == 0)
            {
                return;
            }

            if (!CollectionUpdateCondition(e.CAEXElement.Name.LocalName, e.CAEXParent))
            {
                return;
            }

            // Only a mode exactly equal to Add or Delete rebuilds the list. Other passing modes,
            // including combined flags, refresh items, and only when an XML attribute name is
            // given.
            switch (e.ChangeMode)
            {
                case CAEXElementChangeMode.Add:
                case CAEXElementChangeMode.Delete:
                    UpdateCollection();
                    break;
                default:
                    if (!string.IsNullOrEmpty(e.CAEXAttributeName))
                    {
                        UpdateItem();
                    }

                    break;
            }
        }

        private bool ClearAllCommandCanExecute(object parameter)
        {
	        return this.Count > 0 && !((IList)this).IsReadOnly;
        }

    }
}
