/*
 * A dialog for renaming an external reference's alias. It binds to itself and validates the alias
 * through IDataErrorInfo, so the same checks that flag the input field also block the OK button.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using MahApps.Metro;
using MahApps.Metro.Controls;
using Aml.Editor.ViewModels;
using Aml.Editor.ViewModels.PropertyEditor;
using Aml.Engine.CAEX;

namespace Aml.Editor.Views.Dialogs
{
    /// <summary>
    /// Interaction logic for EditAliasName.xaml
    /// </summary>
    public partial class EditAliasName : MetroWindow, IDataErrorInfo
    {
        private readonly ExternalReferenceType _extRef;

        public string Alias { get; set; }

        public EditAliasName(ExternalReferenceType extRef)
        {
            _extRef = extRef;
            DataContext = this;
            // The alias is copied before InitializeComponent, so the bindings start with the
            // current value, and the reference is left unchanged until OK is pressed.
            Alias = extRef.Alias;

            this.InitializeComponent();
        }

        /// <summary>
        /// No object-level error is reported; all validation happens in the per-property indexer.
        /// </summary>
        public string Error => "";

        /// <summary>
        /// Returns an empty string when the value is valid and an error message otherwise. Only the
        /// "Alias" column is checked.
        /// </summary>
        public string this[string columnName]
        {
            get
            {
                if ("Alias" == columnName)
                {
                    if (string.IsNullOrEmpty(Alias))
                        return "Alias shall not be empty";
                    // Asks the reference editor whether another external reference already uses
                    // this alias, passing this reference so that it is not compared with itself.
                    if (!CAEXExternalReferenceEditor.IsUnique(Alias, _extRef, null))
                        return "Alias shall be unique.";
                }
                return "";
            }
        }


        /// <summary>
        /// The alias is written only when validation reports no error; the reference list is
        /// refreshed after the change.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(this["Alias"]))
                return;
            _extRef.Alias = Alias;
            MainViewModel.Instance.UpdateExternalReferenceList(_extRef, false);
            Close();
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
