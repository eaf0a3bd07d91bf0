/*
 * Backs an OK/Cancel dialog that collects settings for a new list attribute, shown through the
 * DisplayName, Description and PropertySortOrder attributes on ListAttributeViewModel. ItemType
 * and IsNestedList keep each other consistent: a nested list has an empty item type, and any
 * non-empty item type switches nesting off. The info command asks the user first and only then
 * opens the list attribute guidance through the shell.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.CAEXEditors;
using System.Windows.Controls;
using System.Windows.Documents;
using System.ComponentModel;
using Infragistics.Controls.Editors;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Editor.Plugin.Contracts;
using System.Windows.Input;
using System.Windows;
using System.Diagnostics;

namespace Aml.Editor.ViewModels;

public class ListAttributeEditorViewModel : DialogViewModel
{
    private ListAttributeViewModel _listAttributeViewModel;
    private string _name;
    private RelayCommand<object> _showInfoCommand;

    public ListAttributeEditorViewModel()
    {
        Title = "List Attribute";
        ListAttribute = new ListAttributeViewModel();
        HasOkButton = true;
        HasCancelButton = true;
    }

    /// <summary>
    /// Null for nested lists, since their items carry no data type; otherwise it is the text
    /// AttributeReader.DescriptionAttr gives for ItemType.
    /// </summary>
    public string AttributeDataType => ListAttribute.IsNestedList ? null : AttributeReader.DescriptionAttr(ListAttribute.ItemType);

    [Description("Modeling of List Attributes in Automation: MLBPR MLA, V 1.0.0")]
    public ListAttributeViewModel ListAttribute
    {
        get => _listAttributeViewModel;
        set => Set(ref _listAttributeViewModel, value);
    }

    public string Name
    {
        get => _name;
        set => Set(ref _name, value);
    }

    public ICommand ShowInfoCommand => _showInfoCommand ?? (_showInfoCommand = new RelayCommand<object>(ShowInfoCommandExecute, ShowInfoCommandCanExecute));

    private bool ShowInfoCommandCanExecute(object parameter) => true;

    private void ShowInfoCommandExecute(object parameter)
    {
        var question = new StringBuilder();
        question.AppendLine("Modeling of List Attributes in QuaviFen according to the");
        question.AppendLine("Best Practice Recommendation document:  MLBPR MLA, V 1.0.0");
        question.AppendLine();
        question.AppendLine("Do you want to navigate to the document?");
        // The box is owned by the main window; without one, InvalidOperationException is thrown
        // before anything is shown.
        var result = MessageBox.Show(Application.Current.MainWindow ?? throw new InvalidOperationException(), question.ToString(), "AMLEditor", MessageBoxButton.YesNo, MessageBoxImage.Information);
        if (result != MessageBoxResult.Yes)
            return;
        // UseShellExecute lets the shell open the target in StartPageViewModel.ListAttributes with
        // its default handler instead of starting it as a program.
        Process.Start(new ProcessStartInfo{ UseShellExecute=true,FileName = StartPageViewModel.ListAttributes});
    }

    [Description("Modeling of List Attributes in Automation: MLBPR MLA, V 1.0.0")]
    public class ListAttributeViewModel : ViewModelBase
    {
        private bool _isNested;

        private AttributeDataTypeEnum _itemType;

        [PropertySortOrder(30)]
        [DisplayName("Default value")]
        [Description("A value, used to initialize all list items")]
        public string DefaultValue { get; set; }

        /// <summary>
        /// Sort key 21 sits between ItemType's 20 and DefaultValue's 30, keeping the two linked
        /// settings next to each other in sort order.
        /// </summary>
        [PropertySortOrder(21)]
        [DisplayName("List of lists")]
        [Description("Modeling of nested lists.")]
        public bool IsNestedList
        {
            get => _isNested;
            set
            {
                // The early return also ends the exchange with ItemType. Setting true sets
                // ItemType to Empty, whose setter leaves IsNestedList alone, and setting false
                // never changes ItemType.
                if (_isNested == value)
                    return;
                _isNested = value;
                if (_isNested)
                    ItemType = AttributeDataTypeEnum.Empty;
                RaisePropertyChanged("IsNestedList");
            }
        }

        [PropertySortOrder(50)]
        [DisplayName("Ordered list")]
        [Description("The CAEX element RefSemantic contains „ListType‟ for an unordered list\n" +
            "or „OrderedListType‟ for an ordered list.\n" +
            "In QuaviFen 2.10 the according AttributType is used.")]
        public bool IsOrdered { get; set; }

        [PropertySortOrder(40)]
        [DisplayName("Item number")]
        [Description("Number of list items initially generated.")]
        public int ItemCount { get; set; }

        [PropertySortOrder(10)]
        [DisplayName("Name of items")]
        [Description("In case of an ordered list, the name is an integer number “1, 2, ...”.\n" +
            "In case of an unordered list, the name is used to generate\n" +
            "unique names for all list items.")]
        public string ItemName { get; set; }

        [PropertySortOrder(20)]
        [DisplayName("Item Data type")]
        [Description("The data type of all list items must be either of the same XML built-in\n" +
            "basis data type, or shall be empty to model nested lists.")]
        public AttributeDataTypeEnum ItemType
        {
            get => _itemType;
            set
            {
                if (_itemType == value)
                    return;
                _itemType = value;
                // E.g. with IsNestedList true, choosing any type other than Empty clears it;
                // choosing Empty leaves IsNestedList as it is, so Empty alone does not mark a list
                // as nested.
                if (_itemType != AttributeDataTypeEnum.Empty)
                    IsNestedList = false;
                RaisePropertyChanged("ItemType");
            }
        }
    }
}
