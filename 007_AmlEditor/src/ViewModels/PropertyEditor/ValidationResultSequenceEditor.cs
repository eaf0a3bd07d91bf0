using System.Collections.Generic;
using System.Linq;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    /// <summary>
    /// The findings of one kind of check (IDs, names, path references …) in the validation panel,
    /// one row each, with the counts that the row of the whole group shows.
    /// </summary>
    public class ValidationResultSequenceEditor : ExpandableObservableCollection<ValidationResultElement>
    {
        private readonly CAEXValidator _validator;

        public ValidationResultSequenceEditor(CAEXValidator validator, IEnumerable<ValidationResultElement> results)
            : base(results)
        {
            _validator = validator;
        }

        public int InvalidCount => this.Count(r => r.IsInvalid);

        public int WarningCount => this.Count(r => r.IsWarning);

        public int RepairedCount => this.Count(r => r.IsRepaired);

        /// <summary>
        /// Repairs every finding of the group that can be repaired and updates the counts shown.
        /// </summary>
        internal void RepairAll()
        {
            var repairable = this.Where(r => r.CanRepair).ToList();
            if (repairable.Count == 0)
                return;
            foreach (var result in repairable)
            {
                result.Repair();
            }
            _validator.Refresh();
        }
    }
}
