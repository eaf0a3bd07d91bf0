using Aml.Editor.MVVMBase;

namespace Aml.Editor.ViewModels
{
    /// <summary>
    /// A place the user has visited, kept in the navigation history of the <see cref="Navigator"/>.
    /// </summary>
    public abstract class LocationViewModel : ViewModelBase
    {
        /// <summary>
        /// Brings the location back into view.
        /// </summary>
        internal abstract void Show();
    }
}
