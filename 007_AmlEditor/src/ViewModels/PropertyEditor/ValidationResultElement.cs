using System.Xml.Linq;
using Aml.Engine.Services;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// One finding of the document validation as a row of the validation panel: the validated XML
    /// element, the short message shown as the row's name and the long description shown below the
    /// grid.
    /// </summary>
    public class ValidationResultElement
    {
        private readonly ValidationElement _validationElement;

        public ValidationResultElement(ValidationElement validationElement)
        {
            _validationElement = validationElement;
        }

        public XElement Element => _validationElement.Element;

        public string ValidationInformation => _validationElement.ValidationInformation;

        public string LongDescription => _validationElement.LongDescription;

        internal bool IsRepaired => _validationElement.Result == ValidationResult.Repaired;

        internal bool IsWarning => _validationElement.Result == ValidationResult.Warning;

        internal bool IsInvalid => !IsRepaired && !IsWarning;

        /// <summary>
        /// A finding (an error or a warning) that the validator offers a repair for.
        /// </summary>
        internal bool CanRepair => _validationElement.AvailableRepairOptions != 0;

        /// <summary>
        /// Repairs the finding with the repair options the validator offers; the finding then
        /// counts as repaired.
        /// </summary>
        internal void Repair()
        {
            MainViewModel.ValidatorService.Repair(_validationElement);
        }
    }
}
