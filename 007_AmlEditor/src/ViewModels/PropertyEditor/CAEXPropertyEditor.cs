/*
 * Base for property-grid view models that wrap a CAEX object. Assigning Updater hooks the editor
 * to the global CAEX change event and to the updater, and the change handler turns each change
 * into PropertyChanged notifications for the affected names. Expansion state is kept in the
 * updater's Expansions set, keyed by the wrapped node, not in the editor. Dispose unsubscribes
 * from the updater, and static helpers supply name and scope validation messages for derived
 * editors. CAEXPropertyEditorViewModel swallows exceptions raised while notifying.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.CAEX.Extensions;
using Aml.Engine.Services;
using Aml.Engine.Services.Interfaces;
using Aml.Engine.XML;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public abstract class CAEXPropertyEditor : CAEXPropertyEditorViewModel, IDataErrorInfo, IDisposable
    {
        #region Internal member
        internal PropertyEditorUpdater _updater;
        protected ICAEXWrapper _caexObject;
        private bool disposed;
        /// <summary>
        /// Flag mask tested with a bitwise AND in the change handler; a change mode sharing any bit
        /// with it is handled as an attribute change.
        /// </summary>
        private const CAEXElementChangeMode AttributeChangeModes = (CAEXElementChangeMode)158377;
        #endregion

        #region Protected Methods
        protected abstract void Init();
        #endregion

        #region Properties
        internal virtual PropertyEditorUpdater Updater
        {
            get => _updater;
            set
            {
                // Assigning the same updater again does nothing.
                if (_updater == value) return;

                _updater = value;
                // Removing before adding keeps the handler registered once when a new updater is
                // assigned.
                CaexCommand.CAEXElementChangedEvent -= CaexCommand_CAEXElementChangingEvent;
                CaexCommand.CAEXElementChangedEvent += CaexCommand_CAEXElementChangingEvent;
                this.Updater?.Subscribe(this, CaexCommand_CAEXElementChangingEvent);
            }
        }
        #endregion

        #region Constructor(s)
        protected CAEXPropertyEditor()
        {
        }

        protected CAEXPropertyEditor(PropertyEditorUpdater updater, ICAEXWrapper caex) : this()
        {
            // Set through the property so subscription happens here, before _caexObject is
            // assigned; the handler returns early while CAEXObject is null.
            Updater = updater;
            _caexObject = caex;
        }

        protected CAEXPropertyEditor(PropertyEditorUpdater updater, ICAEXWrapper caex, Func<bool> isEnabled) : this(updater, caex)
        {
            this.IsEnabled = isEnabled;
        }
        #endregion

        #region IDataErrorInfo
        [Browsable(false)]
        public virtual ICAEXWrapper CAEXObject
        {
            get => _caexObject;
            set
            {
                // A new wrapped object changes every displayed value, so all browsable properties
                // are re-announced.
                if (_caexObject == value) return;
                _caexObject = value;
                UpdateAllProperties();
            }
        }

        [Browsable(false)]
        public virtual string Error => string.Empty;

        /// <summary>
        /// Default reports no error for any column; derived editors override it with real checks.
        /// </summary>
        public virtual string this[string columnName] => string.Empty;
        #endregion

        #region IDisposable
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion

        public static event EventHandler<AddedEventArgs> ElementAddedEvent;
        /// <summary>
        /// Static, so one subscriber receives additions reported by any editor.
        /// </summary>
        public static void RaiseElementAddedEvent(object sender, string name)
        {
            ElementAddedEvent?.Invoke(sender, new AddedEventArgs() { Name = name });
        }

        public class AddedEventArgs : EventArgs
        {
            public string Name { get; internal set; }
        }

        [Browsable(false)]
        public override bool IsExpanded
        {
            // Expansion is stored as the tuple (node, "") in the updater, so the getter is false
            // when there is no node.
            get => CAEXObject?.Node != null && this.Updater.Expansions.Contains((CAEXObject?.Node, ""));
            set
            {
                if (CAEXObject?.Node == null) return;

                // Notification is raised only when the set actually changes.
                if (value)
                {
                    if (this.Updater.Expansions.Contains((CAEXObject.Node, ""))) return;
                    this.Updater.Add((CAEXObject.Node, ""));
                    RaisePropertyChanged(nameof(IsExpanded));
                }
                else
                {
                    if (!this.Updater.Expansions.Contains((CAEXObject.Node, ""))) return;
                    this.Updater.Expansions.Remove((CAEXObject.Node, ""));
                    RaisePropertyChanged(nameof(IsExpanded));
                }
            }
        }

        #region Private Methods
        protected Func<bool> IsEnabled { get; }
        internal virtual bool IsVisible(string propertyName)
        {
            return true;
        }

        /// <summary>
        /// Ignored when no document is loaded or either side is null. Example: an attribute-mode
        /// change to "Value" on the wrapped node raises "Value" and then "Values". The same kind of
        /// change on another element raises that element's local name, as does any non-attribute
        /// mode other than Change and Commented.
        /// </summary>
        protected virtual void CaexCommand_CAEXElementChangingEvent(object sender, CAEXElementChangeEventArgs e)
        {
            if (MainViewModel.Instance.CAEXDocument == null) return;

            if (e.CAEXElement == null || CAEXObject == null) return;

            if ((e.ChangeMode & AttributeChangeModes) != 0)
            {
                if (!string.IsNullOrEmpty(e.CAEXAttributeName) && e.CAEXElement.Equals(((IXMLWrapper)CAEXObject).Node))
                {
                    this.RaisePropertyChanged(e.CAEXAttributeName);

                    // Some attribute names feed a second displayed property, which is re-announced
                    // too.
                    switch (e.CAEXAttributeName)
                    {
                        case nameof(RefSemanticType.CorrespondingAttributePath):
                            this.RaisePropertyChanged(e.CAEXElement.Name.LocalName);
                            break;
                        case nameof(AttributeType.RefAttributeType):
                            this.RaisePropertyChanged(nameof(RoleClassType.RefBaseClassPath));
                            break;
                        case nameof(CAEXAttributeEditor.Name):
                            this.RaisePropertyChanged(nameof(CAEXAttributeEditor.CaexName));
                            break;
                        case nameof(AttributeType.Value):
                            this.RaisePropertyChanged(nameof(AttributeType.Values));
                            break;
                    }
                }
                else if (CAEXObject != null && e.CAEXElement != null)
                {
                    this.RaisePropertyChanged(e.CAEXElement.Name.LocalName);
                }
            }
            else if(e.ChangeMode != CAEXElementChangeMode.Change && e.ChangeMode != CAEXElementChangeMode.Commented)
            {
                this.RaisePropertyChanged(e.CAEXElement.Name.LocalName);
            }
        }
        #endregion

        #region Dispose
        protected virtual void Dispose(bool disposing)
        {
            // The disposed flag makes repeated calls no-ops.
            if (disposed) return;

            if (disposing)
            {
                this.Updater?.Unsubscribe();
            }

            disposed = true;
        }
        #endregion

        internal void UpdateAllProperties()
        {
            // For editors implementing ICustomTypeDescriptor this includes their generated
            // properties, not only the reflected ones.
            foreach (var property in TypeDescriptor.GetProperties(this).Cast<PropertyDescriptor>().Where(pd => pd.IsBrowsable))
            {
                RaisePropertyChanged(property.Name);
            }
        }

        protected static string ValidateName(CAEXObject caex, string name)
        {
            var validator = ServiceLocator.GetService<IValidator>();
            // Item2 of the validator's result is the message that is returned.
            return validator.NameValidation(caex, name).Item2;
        }

        /// <summary>
        /// Finds the object's nearest family ancestor: SystemUnitFamilyType inside a system unit
        /// class library, otherwise InterfaceFamilyType. With none there is no scope rule and the
        /// result is empty. Otherwise the referenced object's nearest ancestor with the same tag
        /// must be that same instance.
        /// </summary>
        protected static string ValidateScope(CAEXObject identifiedObject, CAEXObject referenced)
        {
            CAEXWrapper parent;
            if (identifiedObject.Library() is SystemUnitClassLibType)
            {
                parent = ((ICAEXWrapper)identifiedObject).FirstAncestor<SystemUnitFamilyType>();
            }
            else
            {
                parent = ((ICAEXWrapper)identifiedObject).FirstAncestor<InterfaceFamilyType>();
            }

            if (parent is null) return string.Empty;

            CAEXWrapper parentOfIdentifiedObject = ((ICAEXWrapper)referenced).FirstAncestor(parent.TagName) as CAEXBasicObject;

            return parent != parentOfIdentifiedObject ? "linked objects are not in the same scope." : string.Empty;
        }
    }

    public class CAEXPropertyEditorViewModel : ExpandableViewModel
    {
        /// <summary>
        /// Exceptions from handlers are discarded, so a failing binding does not stop the caller,
        /// such as a loop announcing many properties.
        /// </summary>
        public override void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            try
            {
                base.RaisePropertyChanged(propertyName);
            }
            catch
            {
            }
        }
    }
}
