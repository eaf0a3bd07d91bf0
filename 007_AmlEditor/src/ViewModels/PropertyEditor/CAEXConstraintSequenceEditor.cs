/*
 * Lists the constraints of a CAEX attribute as constraint editors and lets the user add new
 * nominal, ordinal or unknown constraints from a small command list. A static factory picks the
 * editor subclass for each requirement, both for the initial list and through the CreateEditor
 * override. For a derived sequence no add commands are built, the add command is disabled and
 * IsEnabled is false. Every collection change is forwarded through the static ConstraintChanged
 * event.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.Util;
using Aml.Engine;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Commands;
using Aml.Engine.CAEX.Extensions;
using Aml.Toolkit.ViewModel;

namespace Aml.Editor.ViewModels.PropertyEditor
{
	public class CAEXConstraintSequenceEditor
        : CAEXElementSequenceEditor<CAEXConstraintEditor, AttributeValueRequirementType>
    {
        private readonly bool _isDerived;
        private ICommand _addSelectedItemCommand;
        
        public CAEXConstraintSequenceEditor(CAEXPropertyEditor editor, CAEXSequence<AttributeValueRequirementType> caexValues, bool isDerived = false)
            : base(editor, editor.Updater, caexValues, caexValues.Select(c => CreateConstraintEditor(editor.Updater, c, isDerived)))
        {
            IsMultipleChoice = true;

            if (AMLConfig.AutoExpand) IsExpanded = true;
            _isDerived = isDerived;
            // Derived sequences get no add commands, so AddibleItemsList stays null for them.
            if (_isDerived) return;
            CreateAddibleItems();
        }

        /// <summary>
        /// Static, so subscribers hear changes from every constraint sequence instance, with that
        /// instance as sender.
        /// </summary>
        public static event EventHandler<NotifyCollectionChangedEventArgs> ConstraintChanged;

        public override bool IsEnabled => !_isDerived;
        protected override CAEXConstraintEditor CreateEditor(PropertyEditorUpdater updater, AttributeValueRequirementType caexObject)
        {
            return CreateConstraintEditor(updater, caexObject, _isDerived);
        }

        public ObservableCollection<AMLNodeCommand> AddibleItemsList { get; set; }
        
        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Raised only after the base has written any removals back to the model.
            base.OnCollectionChanged(e);

            ConstraintChanged?.Invoke(this, e);
        }
        
        #region Handling of nodes in the mini-AML-Explorer

        public ICommand AddSelectedItemCommand
        {
            get
            {
                return _addSelectedItemCommand
                       ?? (_addSelectedItemCommand = new RelayCommand<object>( AddSelectedItemCommandExecute, AddSelectedItemCommandCanExecute));
            }
        }

		public CAEXAttributeEditor Editor => base.Editor as CAEXAttributeEditor;

		#endregion

		/// <summary>
		/// Checks the requirement kinds in a fixed order (nominal, ordinal, unknown) and returns
		/// the first match. A requirement with none of them gets the plain constraint editor.
		/// </summary>
		private static CAEXConstraintEditor CreateConstraintEditor(PropertyEditorUpdater updater, AttributeValueRequirementType caexObject, bool isDerived = false)
        {
            if (caexObject.NominalScaledType.Exists)
                return new CAEXNominalConstraintEditor(updater, caexObject, isDerived);

            if (caexObject.OrdinalScaledType.Exists)
                return new CAEXOrdinalConstraintEditor(updater, caexObject, isDerived);

            if (caexObject.UnknownType.Exists)
				return new CAEXUnknowConstraintEditor(updater, caexObject, isDerived);

            return new CAEXConstraintEditor(updater, caexObject, isDerived);
        }

        #region Command action methods

        private bool AddSelectedItemCommandCanExecute(object parameter)
        {
            return !_isDerived;
        }

        /// <summary>
        /// The parameter is the type name from AddibleItemsList. The new requirement is created in
        /// the document that owns the sequence and then inserted into it.
        /// </summary>
        private void AddSelectedItemCommandExecute(object parameter)
        {
            var item = parameter as string;
            if (string.IsNullOrEmpty(item)) return;

            var caexObject = ((ICAEXWrapper) _sequence.CAEXOwner).CAEXDocument().Create<AttributeValueRequirementType>();
            // An unrecognised name still inserts a requirement, just without any scaled type.
            switch (item)
            {
                case "NominalScaledType":
                    caexObject.New_NominalType();
                    break;
                case "OrdinalScaledType":
                    caexObject.New_OrdinalType();
                    break;
                case "UnknownType":
                    caexObject.New_UnknownType();
                    break;
            }

            _sequence.Insert(caexObject);

            // Announced as a Constraint addition for the attribute editor that owns this sequence.
            CAEXPropertyEditor.RaiseElementAddedEvent(Editor, "Constraint");
        }

        private void CreateAddibleItems()
        {
            // The Parameter strings must match the case labels in AddSelectedItemCommandExecute;
            // all three items share one lazily created command.
            AddibleItemsList = new ObservableCollection<AMLNodeCommand>
            {
                new AMLNodeCommand(AddSelectedItemCommand) {Parameter = "NominalScaledType", Name = "NominalScaledType"},
                new AMLNodeCommand(AddSelectedItemCommand) {Parameter = "OrdinalScaledType", Name = "OrdinalScaledType"},
                new AMLNodeCommand(AddSelectedItemCommand) {Parameter = "UnknownType", Name = "UnknownType"}
            };
        }

        #endregion
    }
}
