using System;
using System.Windows.Input;
using Aml.Editor.Plugin.Contracts;
using Aml.Editor.ViewModels.CAEXEditors;
using Aml.Engine.CAEX;
using Aml.Engine.CAEX.Extensions;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    /// <summary>
    /// One entry in a review protocol; subclasses that can repair an object override
    /// RepairCommandExecute.
    /// </summary>
    public class ReviewIssue : DialogViewModel
    {
        private RelayCommand<object> _repairCommand;
        private string _description;
        private bool _hasRepairMethod;
        private bool _isInstance;
        private ReviewResultEnum _reviewResultEnum;

        /// <summary>
        /// Gets or sets the category, the review issue belongs to
        /// </summary>
        public string Category { get; set; }

        /// <summary>
        /// Gets or sets the description of the review issue
        /// </summary>
        public string Description 
        {
            get => _description; 
            set => Set(ref _description, value);
        }


        /// <summary>
        /// Gets or sets if the review issue has a repair method
        /// </summary>
        public bool HasRepairMethod
        {
            get => _hasRepairMethod;
            set => Set(ref _hasRepairMethod, value);
        }

        /// <summary>
        /// Gets or sets if the review issue is related to an instance
        /// </summary>
        public bool IsInstance
        {
            get => _isInstance;
            set => Set(ref _isInstance, value);
        }

        /// <summary>
        /// Gets the command for the repair
        /// </summary>
        public ICommand RepairCommand => _repairCommand ??= new RelayCommand<object>(RepairCommandExecute, RepairCommandCanExecute);

        internal int Number { get; set; }

        internal bool IsSummary { get; set; }

        /// <summary>
        /// Bit test, so any result carrying an Invalid flag counts, not just one exact value.
        /// </summary>
        internal bool IsInvalid => (ReviewResult & ReviewResultEnum.Invalid) != 0;

        /// <summary>
        /// Exact match, so only a plain Hint counts as a recommendation.
        /// </summary>
        internal bool IsRecommended => ReviewResult == ReviewResultEnum.Hint;

        internal bool IsValid => ReviewResult == ReviewResultEnum.Verified;

        public ReviewResultEnum ReviewResult
        {
            get => _reviewResultEnum;
            set
            {
                // if the review issue is repaired successfully and its review result is changed to verified, we don't want the issue to have a repair method
                if (Set(ref _reviewResultEnum, value) && value == ReviewResultEnum.Verified)
                {
                    HasRepairMethod = false;
                    // Refresh is assigned by the owner and may be null, so it is invoked
                    // conditionally.
                    Refresh?.Invoke();
                }
            }
        }

        public virtual string RepairTip { get; }

        protected CAEXBasicObject CAEXObject { get; set; }

        public Action Refresh { get; internal set; }

        /// <summary>
        /// Replaces the issue text so the list shows the repair was not done.
        /// </summary>
        protected override void CancelCommandExecute(object parameter)
        {
            Description = "Repair canceled";
            base.CancelCommandExecute(parameter);
        }

        /// <summary>
        /// Repair is enabled only while HasRepairMethod is true, which a Verified result turns off.
        /// </summary>
        private bool RepairCommandCanExecute(object parameter)
        {
            return HasRepairMethod;
        }

        /// <summary>
        /// Empty by default; issues without a subclass cannot repair anything.
        /// </summary>
        protected virtual void RepairCommandExecute(object parameter)
        {

        }

    }
}
