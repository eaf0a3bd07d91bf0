/*
 * Holds one entry of an AML object list: a name, a category, selection and edit state, and an
 * optional child collection whose view is grouped by Category. The library builders cast Caex to a
 * class library type and flatten its class tree depth-first into AmlObjects, giving each entry its
 * immediate parent's name as Category and this instance as Library. Category is also parsed as an
 * HTML colour string, from which Color and ImageFromCategory are derived. BeginEdit snapshots
 * Name, and CancelEdit restores it. Validation of the Name column is delegated to EvaluateName.
 */
using Aml.Editor.MVVMBase;
using Aml.Engine.AmlObjects.Extensions;
using Aml.Engine.CAEX;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Data;
using System.Windows.Input;

namespace Aml.Editor.ViewModels.CAEXEditors
{
    /// <summary>
    /// Entity to represent Aml internal element(s).
    /// This class is designed to be used as datasource in AmlObjectsListEditor component.
    /// Unfortuntatelly AmlObjectsListEditor is not nice written.
    /// As different viewmodels according to Aml 'aml' files are stored in one ObservableCollection.
    /// AmlObjectViewModel is representing all those different structures. Make it quit hard to manage.
    /// </summary>
    public class AmlObjectViewModel : ViewModelBase, IEditableObject, IDataErrorInfo
    {
        #region private fields

        /// <summary>
        /// Snapshot taken by BeginEdit; it carries only the name and is null outside an edit
        /// session.
        /// </summary>
        private AmlObjectViewModel _cachedCopy;

        /// <summary>
        /// Created lazily by the AmlObjects getter, never in a constructor.
        /// </summary>
        private ObservableCollection<AmlObjectViewModel> _amlObjects;

        private string _category;

        private bool _isInEditMode;

        private bool _isSelected;

        private string _name;

        #endregion private fields


        /// <summary>
        /// Re-raises Name without changing it so that bindings re-read the current value.
        /// </summary>
        internal void Update()
        {
            this.RaisePropertyChanged("Name");
        }
        /// <summary>
        /// Goes through the property setters, so Name is also copied into SelectedValue.
        /// </summary>
        public AmlObjectViewModel(string name, string category = "")
        {
            Name = name;
            Category = category;
        }

        /// <summary>
        /// Uses CAEXObject.Name when the object derives from CAEXObject, otherwise the local XML
        /// element name; a null caex leaves Name null.
        /// </summary>
        public AmlObjectViewModel(CAEXBasicObject caex, string category)
        {
            var caexObject = caex as CAEXObject;
            Name = caexObject != null ?
                caexObject.Name :
                caex?.Node.Name.LocalName;
            Category = category;
            Caex = caex;
        }

        #region public properties

        public ObservableCollection<AmlObjectViewModel> AmlObjects
        {
            get
            {
                // Returns the existing collection so that the grouping below is added only once.
                if (_amlObjects != null)
                {
                    return _amlObjects;
                }

                // Must be assigned before AmlObjectsView is read, because that property calls this
                // getter again; with the field still null it would recurse without end.
                _amlObjects = new ObservableCollection<AmlObjectViewModel>();
                AmlObjectsView.GroupDescriptions?.Add(new PropertyGroupDescription("Category"));

                return _amlObjects;
            }
        }

        /// <summary>
        /// The default view of the same collection instance is reused, so the grouping added in
        /// AmlObjects persists; 'as' yields null if the view is not a ListCollectionView.
        /// </summary>
        public ListCollectionView AmlObjectsView => CollectionViewSource.GetDefaultView(AmlObjects) as ListCollectionView;

        /// <summary>
        /// Represents orignal Caex object
        /// </summary>
        public CAEXBasicObject Caex { get; set; }

        public string Category
        {
            get
            {
                return _category;
            }
            set
            {
                // Skips notifications when the value is unchanged.
                if (_category == value) return;

                _category = value;

                // Color and ImageFromCategory are both computed from Category, so they are
                // notified too.
                RaisePropertyChanged("Category");
                RaisePropertyChanged("ImageFromCategory");
                RaisePropertyChanged("Color");
            }
        }

        /// <summary>
        /// Color of the category as System.Windows.Media.Color
        /// </summary>
        public System.Windows.Media.Color Color
        {
            get
            {
                // Category is read as an HTML colour, e.g. "#FF0000" gives A=255, R=255, G=0, B=0,
                // and is copied channel by channel into a WPF colour.
                Color color = ColorTranslator.FromHtml(Category);
                return  System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
            }
            set
            {
                // Goes through the Category setter, so all three change notifications fire.
                Category = value.ToString();
            }
        }

        /// <summary>
        /// generic icomman to represent when object in amlobjectlist is selected
        /// </summary>
        public ICommand Command { get; set; }

        public System.Windows.Media.ImageSource ImageFromCategory
        {
            get
            {
                // Paints a 10x10 square in the category colour, encodes it as a BMP in memory and
                // loads it as a WPF BitmapImage; a new image is built on each read.
                Bitmap bmp = new Bitmap(10, 10);
                System.Drawing.SolidBrush brush = new SolidBrush(ColorTranslator.FromHtml(Category));

                using (System.Drawing.Graphics graph = System.Drawing.Graphics.FromImage(bmp))
                {
                    graph.FillRectangle(brush, 0, 0, 10, 10);
                }

                System.IO.MemoryStream ms = new System.IO.MemoryStream();
                bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Bmp);
                System.Windows.Media.Imaging.BitmapImage image = new System.Windows.Media.Imaging.BitmapImage();
                image.BeginInit();
                // Save leaves the stream position at its end, so it is rewound before the
                // BitmapImage reads it.
                ms.Seek(0, System.IO.SeekOrigin.Begin);
                image.StreamSource = ms;
                image.EndInit();

                return image;
            }
        }

        public bool IsInEditMode
        {
            get
            {
                return _isInEditMode;
            }

            // Private: only BeginEdit, CancelEdit and EndEdit change the edit state.
            private set
            {
                Set(ref _isInEditMode, value, "IsInEditMode");
            }
        }

        public bool IsSelected
        {
            get
            {
                return _isSelected;
            }

            set
            {
                Set(ref _isSelected, value, "IsSelected");
            }
        }

        public AmlObjectViewModel Library { get; set; }

        /// <summary>
        /// Name of amlobject
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                // Equal values return early, so SelectedValue is not overwritten and no
                // notification is raised.
                if (_name == value) return;
                _name = value;
                //attributeValue and Name is the same thing.
                // one is used by designer the other on amlobject list. as this entity is shared two name was needed.
                SelectedValue = _name;
                RaisePropertyChanged("Name");
            }
        }

        string _attributeValue;
        /// <summary>
        /// Setting it raises no change notification. It shares SelectedValue with Name, so
        /// whichever of the two was set last decides SelectedValue.
        /// </summary>
        public string AttributeValue
        {
            get => _attributeValue;
            set
            {
                _attributeValue = value;
                SelectedValue = _attributeValue;
            }
        }
        #endregion

        /// <summary>
        /// Represents value of the item that currently is selected as suggestion for collecton property.
        /// For example in limit to class attribute, when You can select nominal then in this collection we have workingpoints. Then SelectedValue represents MassFlowRate
        /// </summary>
        public string SelectedValue { get; set; }

        #region IDataError 
        /// <summary>
        /// Always empty, so no object-level error is ever reported.
        /// </summary>
        public string Error
        {
            get
            {
                return "";
            }
        }

        // use when implementing specific entity validation
        internal Func<AmlObjectViewModel, string> EvaluateName { get; set; }
        public string this[string columnName]
        {
            get
            {
                // Only the "Name" column is validated; an empty string means valid, and without
                // EvaluateName every column is valid.
                if (columnName == "Name")
                {
                    //If property for validation is set then invoke it
                    if (EvaluateName != null)
                    {
                        return EvaluateName(this);
                    }
                }
                return "";
            }
        }
        #endregion

        public void BeginEdit()
        {
            // Only the name is cached; Category and other properties are not restored by
            // CancelEdit.
            _cachedCopy = new AmlObjectViewModel(_name, "");
            IsInEditMode = true;
        }

        public void BuildFacetAttributeList(InternalElementType internalElement, string category)
        {
            // A non-facet element adds nothing. Otherwise each facet attribute is appended with
            // the given category and Library set to this; the list is not cleared first, so
            // repeated calls add duplicates.
            if (!internalElement.AMLFacet().IsFacet)
                return;

            foreach (var attributeType in internalElement.AMLFacet().FacetAttribute)
            {
                AmlObjects.Add(new AmlObjectViewModel(attributeType, category) { Library = this });
            }
        }

        public void BuildFacetInterfaceList(InternalElementType internalElement, string category)
        {
            // Same pattern as BuildFacetAttributeList, but for the facet's external interfaces.
            if (!internalElement.AMLFacet().IsFacet)
                return;

            foreach (var externalInterfaceType in internalElement.AMLFacet().FacetExternalInterface)
            {
                AmlObjects.Add(new AmlObjectViewModel(externalInterfaceType, category) { Library = this });
            }
        }

        /// <summary>
        /// Build list for aml objects for interface lib
        /// </summary>
        public void BuildObjectListFromInterfaceClassLib()
        {
            // No-op unless Caex is an InterfaceClassLibType. Entries come out in pre-order: for
            // library "L" with class A holding child B, A gets Category "L" and B gets Category
            // "A".
            var interfaceFamilyLib = Caex as InterfaceClassLibType;

            if (interfaceFamilyLib == null)
                return;

            foreach (var interfaceClass in interfaceFamilyLib.InterfaceClass)
            {
                AmlObjects.Add(new AmlObjectViewModel(interfaceClass, interfaceFamilyLib.Name) { Library = this });

                foreach (var amlObjectViewModel in BuildObjectListFromInterfaceClass(interfaceClass))
                {
                    AmlObjects.Add(amlObjectViewModel);
                }
            }
        }

        /// <summary>
        /// Build list of aml objects for RoleClassLib
        /// </summary>
        public void BuildObjectListFromRoleClassLib()
        {
            // No-op unless Caex is a RoleClassLibType; each top-level role class is followed by
            // its nested classes, depth-first.
            var roleClassLib = Caex as RoleClassLibType;

            if (roleClassLib == null)
                return;

            foreach (var roleClass in roleClassLib.RoleClass)
            {
                AmlObjects.Add(new AmlObjectViewModel(roleClass, roleClassLib.Name) { Library = this });

                foreach (var amlObjectViewModel in BuildObjectListFromRoleClass(roleClass))
                {
                    AmlObjects.Add(amlObjectViewModel);
                }
            }
        }

        /// <summary>
        /// Build List of aml objects from sucLib
        /// </summary>
        public void BuildObjectListFromSucClassLib()
        {
            // No-op unless Caex is a SystemUnitClassLibType; top-level classes get the library
            // name as Category, and nested ones their parent's name.
            var tmp = Caex as SystemUnitClassLibType;

            if (tmp == null)
                return;

            foreach (var interfaceType in tmp.SystemUnitClass)
            {
                AmlObjects.Add(new AmlObjectViewModel(interfaceType, tmp.Name) { Library = this });

                foreach (var amlObjectViewModel in BuildObjectListFromSucClass(interfaceType))
                {
                    AmlObjects.Add(amlObjectViewModel);
                }
            }
        }

        public void CancelEdit()
        {
            if (_cachedCopy != null)
            {
                // Restores through the setter, so Name is notified and SelectedValue is reset to
                // the old name.
                Name = _cachedCopy._name;
            }

            // Cleared even when no edit was begun, so the object always leaves edit mode.
            _cachedCopy = null;
            IsInEditMode = false;
        }

        public void EndEdit()
        {
            // Keeps the current name and only discards the snapshot.
            _cachedCopy = null;
            IsInEditMode = false;
        }

        /// <summary>
        /// iterate throuhgt suc lib object
        /// </summary>
        /// <param name="sucClass"></param>
        /// <returns></returns>
        private IEnumerable<AmlObjectViewModel> BuildObjectListFromSucClass(SystemUnitFamilyType sucClass)
        {
            // Recursive iterator, evaluated lazily as the caller enumerates it; Library is always
            // this root view model, not the immediate parent.
            foreach (var interfaceType in sucClass.SystemUnitClass)
            {
                yield return new AmlObjectViewModel(interfaceType, sucClass.Name) { Library = this };

                foreach (AmlObjectViewModel viewModel in BuildObjectListFromSucClass(interfaceType))
                {
                    yield return viewModel;
                }
            }
        }

        /// <summary>
        /// iterate role object to lib
        /// </summary>
        /// <param name="roleClass"></param>
        /// <returns></returns>
        private IEnumerable<AmlObjectViewModel> BuildObjectListFromRoleClass(RoleFamilyType roleClass)
        {
            // Same recursion as for system unit classes: each role is yielded before its nested
            // roles.
            foreach (var roleType in roleClass.RoleClass)
            {
                yield return new AmlObjectViewModel(roleType, roleClass.Name) { Library = this };

                foreach (AmlObjectViewModel viewModel in BuildObjectListFromRoleClass(roleType))
                {
                    yield return viewModel;
                }
            }
        }

        /// <summary>
        /// iterate interface recusively to lib object
        /// </summary>
        /// <param name="interfaceClass"></param>
        /// <returns></returns>
        private IEnumerable<AmlObjectViewModel> BuildObjectListFromInterfaceClass(InterfaceFamilyType interfaceClass)
        {
            // Because this is an iterator method, the exception is thrown only when enumeration
            // starts, not when the method is called.
            if (interfaceClass == null)
                throw new ArgumentNullException(nameof(interfaceClass));

            foreach (var interfaceType in interfaceClass.InterfaceClass)
            {
                // Category is the name of the immediate parent class, so siblings are grouped
                // together under that parent.
                yield return new AmlObjectViewModel(interfaceType, interfaceClass.Name) {Library = this};

                foreach (AmlObjectViewModel viewModel in BuildObjectListFromInterfaceClass(interfaceType))
                {
                    yield return viewModel;
                }
            }
        }
    }
}
