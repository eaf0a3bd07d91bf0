/*
 * View model holding one flag, IsExternal, whose setter goes through the base Set helper with the
 * property name.
 */
using Aml.Editor.MVVMBase;

namespace Aml.Editor.ViewModels
{
    public class AMLDocumentViewModel : ViewModelBase
    {
        #region Members
        private bool _isExternal;
        #endregion

        #region Properties
        public bool IsExternal
        {
            get { return this._isExternal; }
            set { this.Set(ref this._isExternal, value, nameof(IsExternal)); }
        }
        #endregion
    }
}
