/*
 * Backs a confirmation dialog with OK, Cancel and Close buttons that can record the user's answer
 * in AMLConfig. SaveAnswerProperty must name the setting before OK or Close runs: OK stores 'Y',
 * Close stores 'N', and Cancel stores nothing. SaveAnswerChecked mirrors the inverse of
 * ShowAskForActionDialog.
 */
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Editor.Util;
using System.Windows.Controls;

namespace Aml.Editor.ViewModels
{
    public class MessageBoxViewModel : DialogViewModel
    {
        private string _messageText;

        public MessageBoxViewModel()
        {
            HasCancelButton = true;
            HasOkButton = true;
            HasCloseButton = true;
        }

        public string SaveAnswerProperty { get; set; }

        public string MessageText
        {
            get { return _messageText; }
            set { base.Set<string>(ref _messageText, value); }
        }

        public bool SaveAnswerChecked
        {
            get
            {
                // Checked means the dialog should stop asking, so the stored flag is negated in
                // both directions. The stored value must be a boxed bool for the cast to succeed.
                return !(bool)AMLConfig.Instance.GetPropertyValue("ShowAskForActionDialog");
            }
            set
            {
                AMLConfig.Instance.SetPropertyValue("ShowAskForActionDialog", !value);
                RaisePropertyChanged("SaveAnswerChecked");
            }
        }

        protected override void OkCommandExecute(object parameter)
        {
            // The answer is written as a char under the key the caller supplied, before the base
            // handler runs.
            AMLConfig.Instance.SetPropertyValue(SaveAnswerProperty, 'Y');
            base.OkCommandExecute(parameter);
        }

        protected override void CloseCommandExecute(object parameter)
        {
            AMLConfig.Instance.SetPropertyValue(SaveAnswerProperty, 'N');
            base.CloseCommandExecute(parameter);
        }
    }

}
