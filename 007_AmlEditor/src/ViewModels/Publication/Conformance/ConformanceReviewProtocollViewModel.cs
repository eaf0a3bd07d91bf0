/*
 * Collects conformance review issues in an observable list and shows them through a view that is
 * grouped by category and filtered, where the filter also recounts totals and visible counts.
 * Issues enter through AddIssue. There, attribute, external interface and internal element issues
 * may be folded into one summary issue per kind once more than ten have arrived. Every change to a
 * filter flag or to the category calls Refresh, which zeroes all counters and then re-runs
 * FilterIssues over every issue, so the counts are rebuilt from scratch on each pass. The
 * publishing constructor adds grouping and filtering; the parameterless one only builds the list
 * and its view.
 */
using Aml.Editor.ViewModels.CAEXEditors;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public class ConformanceReviewProtocollViewModel : DialogViewModel
    {
        /// <summary>
        /// Category names shown in the selector. ALL matches every issue in FilterIssues; any other
        /// name must equal an issue's Category exactly.
        /// </summary>
        internal const string ALL = "All";
        internal const string AMLSTANDARD = "AutomationML Standard";
        internal const string MODELING = "Modeling of Libraries, Classes and Types";
        internal const string NAMING = "Naming of Libraries and Classes";
        internal const string SELFIDENT = "Document Self Identification";
        internal const string STRUCTURE = "Structuring Libraries";
        internal const string VERSIONING = "Versioning of Classes and Libraries";

        /// <summary>
        /// Chains to the parameterless constructor first, because Issues reads the view source that
        /// it creates. Setting SelectedCategory to the first entry (ALL) triggers the first
        /// Refresh, and the ShowRecommendations assignment triggers another.
        /// </summary>
        public ConformanceReviewProtocollViewModel(PublishingViewModel publishingViewModel) : this()
        {
            Publishing = publishingViewModel;
            Categories = [ALL, AMLSTANDARD, NAMING, VERSIONING, STRUCTURE, SELFIDENT, MODELING];
            // Groups the view by each issue's Category property, so the list shows one group per
            // category.
            PropertyGroupDescription groupDescription = new("Category");
            Issues.GroupDescriptions?.Add(groupDescription);
            Issues.Filter = new Predicate<object>(FilterIssues);
            SelectedCategory = Categories[0];
            ShowRecommendations = PublishingViewModel.RecommendationsAreReviewd;
        }

        /// <summary>
        /// Without a publishing dialog (e.g. the validation after a version upgrade) the issues are
        /// collected unfiltered; AddIssue refreshes their view all the same.
        /// </summary>
        public ConformanceReviewProtocollViewModel()
        {
            Reviews = [];
            // The view source wraps the observable list, so adding or removing issues updates the
            // view without rebuilding it.
            _issuesCollection = new CollectionViewSource()
            {
                Source = Reviews
            };
        }

        private CollectionViewSource _issuesCollection;

        public List<string> Categories { get; }

        public CollectionView Issues => (CollectionView)_issuesCollection.View;

        public PublishingViewModel Publishing { get; }

        private string _selectedCategory;

        public string SelectedCategory
        {
            get => _selectedCategory;
            // Every assignment, even of an unchanged value, re-runs the filter and so recounts all
            // issues; the other flag setters below behave the same way.
            set
            {
                Set(ref _selectedCategory, value);
                Refresh();
            }
        }

        private bool _showRecommendations = true;

        public bool ShowRecommendations
        {
            get => _showRecommendations;
            set
            {
                Set(ref _showRecommendations, value);
                Refresh();
            }
        }

        private bool _showRepaired;

        public bool ShowRepaired
        {
            get => _showRepaired;
            set
            {
                Set(ref _showRepaired, value);
                Refresh();
            }
        }

        private bool _showViolations = true;

        public bool ShowViolations
        {
            get => _showViolations;
            set
            {
                Set(ref _showViolations, value);
                Refresh();
            }
        }

        private bool _showInstances = true;

        public bool ShowInstances
        {
            get => _showInstances;
            set
            {
                Set(ref _showInstances, value);
                Refresh();
            }
        }

        private bool _showClasses = true;

        public bool ShowClasses
        {
            get => _showClasses;
            set
            {
                Set(ref _showClasses, value);
                Refresh();
            }
        }

        /// <summary>
        /// Zeroing must come before Issues.Refresh. The filter only ever increments the counters,
        /// so without this reset each refresh would add to the previous totals.
        /// </summary>
        internal void Refresh()
        {
            NumberRepaired = 0;
            NumberOfClasses = 0;
            NumberOfInstances = 0;
            NumberRecommendations = 0;
            NumberViolations = 0;
            VisibleClasses = 0;
            VisibleRecommendations = 0;
            VisibleRepaired = 0;
            VisibleInstances = 0;
            VisibleViolations = 0;
            Issues.Refresh();
        }

        internal System.Collections.ObjectModel.ObservableCollection<ReviewIssue> Reviews { get; }

        /// <summary>
        /// Running totals per issue kind, raised for every issue passed to AddIssue, including
        /// those later folded into a summary; nothing here resets them.
        /// </summary>
        private int _attributeViolations = 0;
        private int _interfaceViolations = 0;
        private int _internalElementViolations = 0;
        /// <summary>
        /// Above this many issues of one kind, the individual issues are replaced by a summary.
        /// </summary>
        private const int MaxInstanceIssues = 10;

        /// <summary>
        /// Returns a summary for AddIssue to add in place of the incoming issue when count exceeds
        /// MaxInstanceIssues and more than one issue of type T is listed. Returns null when a
        /// summary already exists and has only been updated. Otherwise it returns the incoming
        /// issue unchanged. Example: the eleventh attribute issue arrives with ten already listed,
        /// so all ten are removed and a summary with Number 11 is returned. The twelfth finds that
        /// single summary, sets its Number to 12 and returns null.
        /// </summary>
        internal ReviewIssue CheckInstanceIssue<T>(ReviewIssue issue, string tagName, int count) where T : ReviewIssue, new()
        {
            // A copied list, so removing items from Reviews inside the loop does not disturb the
            // iteration.
            List<T> attributeIssues = Reviews.OfType<T>().ToList();
            if (attributeIssues.Count > 1 && count > MaxInstanceIssues)
            {
                foreach (T attributeIssue in attributeIssues)
                {
                    Reviews.Remove(attributeIssue);
                }
                issue = new T()
                {
                    Description = $"There are {count} {tagName} without a type reference",
                    ReviewResult = ReviewResultEnum.Hint,
                    HasRepairMethod = false,
                    IsInstance = true,
                    IsSummary = true,
                    Number = count,
                    Category = MODELING
                };
            }
            else if (attributeIssues.Count == 1 && attributeIssues[0].IsSummary)
            {
                // Updates the existing summary in place; returning null keeps AddIssue from adding
                // anything.
                attributeIssues[0].Description = $"There are {count} {tagName} without a type reference";
                attributeIssues[0].Number = count;
                return null;
            }
            return issue;
        }

        private int _visibleClasses;

        public int VisibleClasses
        {
            get => _visibleClasses;
            set => Set(ref _visibleClasses, value);
        }

        private int _numberOfClasses;

        public int NumberOfClasses
        {
            get => _numberOfClasses;
            set => Set(ref _numberOfClasses, value);
        }

        private int _visibleRepaired;

        public int VisibleRepaired
        {
            get => _visibleRepaired;
            set => Set(ref _visibleRepaired, value);
        }

        private int _visibleInstances;

        public int VisibleInstances
        {
            get => _visibleInstances;
            set => Set(ref _visibleInstances, value);
        }

        private int _numberRepaired;

        public int NumberRepaired
        {
            get => _numberRepaired;
            set => Set(ref _numberRepaired, value);
        }

        private int _numberOfInstances;

        public int NumberOfInstances
        {
            get => _numberOfInstances;
            set => Set(ref _numberOfInstances, value);
        }

        /// <summary>
        /// Adds one issue to the totals regardless of filters and category. A repaired (valid)
        /// issue counts only as repaired. Any other issue counts as an instance or a class, then as
        /// a violation, or as a recommendation if recommended. A summary issue adds its Number
        /// instead of one, so a summary for 15 attributes adds 15 instances.
        /// </summary>
        private void IncrementState(ReviewIssue issue)
        {
            if (issue.IsValid)
            {
                NumberRepaired++;
                return;
            }
            if (issue.IsInstance)
            {
                if (issue.IsSummary)
                {
                    NumberOfInstances += issue.Number;
                }
                else
                {
                    NumberOfInstances++;
                }
            }
            else
            {
                NumberOfClasses++;
            }
            if (issue.IsInvalid)
            {
                NumberViolations++;
                return;
            }

            if (issue.IsRecommended)
            {
                if (issue.IsSummary)
                {
                    NumberRecommendations += issue.Number;
                }
                else
                {
                    NumberRecommendations++;
                }
            }
        }

        /// <summary>
        /// Null input is ignored. What CheckInstanceIssue leaves is given this view model's
        /// Refresh, so that the issue can trigger a recount itself. It is then added, followed by a
        /// full recount.
        /// </summary>
        internal void AddIssue(ReviewIssue issue)
        {
            if (issue == null)
            {
                return;
            }

            if (issue is AttributeReviewIssue)
            {
                _attributeViolations++;
                issue = CheckInstanceIssue<AttributeReviewIssue>(issue, "Attributes", _attributeViolations);

            }
            else if (issue is ExternalInterfaceReviewIssue)
            {
                _interfaceViolations++;
                issue = CheckInstanceIssue<ExternalInterfaceReviewIssue>(issue, "External Interfaces", _interfaceViolations);

            }
            else if (issue is InternalElementReviewIssue)
            {
                _internalElementViolations++;
                issue = CheckInstanceIssue<InternalElementReviewIssue>(issue, "Internal Elements", _internalElementViolations);
            }
            if (issue != null)
            {
                issue.Refresh = Refresh;
                Reviews.Add(issue);
                Refresh();
            }
        }

        /// <summary>
        /// Called by the view for each issue on every refresh. Totals are incremented before any
        /// filter test, so they cover hidden issues too. Visible counters grow only for issues that
        /// pass every flag and match the category. Example: with ShowRepaired false, a valid issue
        /// adds one to NumberRepaired and is hidden.
        /// </summary>
        private bool FilterIssues(object obj)
        {
            ReviewIssue issue = (ReviewIssue)obj;
            IncrementState(issue);


            if (!ShowRepaired && issue.IsValid)
            {
                return false;
            }
            if (!ShowClasses && !issue.IsInstance)
            {
                return false;
            }
            if (!ShowInstances && issue.IsInstance)
            {
                return false;
            }
            if (!ShowRecommendations && issue.IsRecommended)
            {
                return false;
            }
            if (!ShowViolations && issue.IsInvalid)
            {
                return false;
            }
            // The category is tested after the flags, so an issue of another category is hidden
            // but still counted in the totals.
            bool categoryIsMatching = SelectedCategory == ALL || issue.Category == SelectedCategory;
            if (categoryIsMatching)
            {
                // A visible repaired issue adds only to VisibleRepaired and returns early, so it
                // is counted as neither instance nor class.
                if (issue.IsValid)
                {
                    VisibleRepaired++;
                    return categoryIsMatching;
                }
                else if (issue.IsInvalid)
                {
                    VisibleViolations++;
                }
                else if (issue.IsRecommended)
                {
                    if (issue.IsSummary)
                    {
                        VisibleRecommendations += issue.Number;
                    }
                    else
                    {
                        VisibleRecommendations++;
                    }
                }

                // Summary issues add their Number, matching how IncrementState counts instances.
                if (issue.IsInstance)
                {
                    if (issue.IsSummary)
                    {
                        VisibleInstances += issue.Number; //Is Summary
                    }
                    else
                    {
                        VisibleInstances++;
                    }
                }
                else
                {
                    VisibleClasses++;
                }
            }
            return categoryIsMatching;
        }

        private int _visibleViolations;

        public int VisibleViolations
        {
            get => _visibleViolations;
            set => Set(ref _visibleViolations, value);
        }

        private int _numberViolations;

        public int NumberViolations
        {
            get => _numberViolations;
            set => Set(ref _numberViolations, value);
        }

        private int _visibleRecommendations;

        public int VisibleRecommendations
        {
            get => _visibleRecommendations;
            set => Set(ref _visibleRecommendations, value);
        }

        private int _numberRecommenDations;

        public int NumberRecommendations
        {
            get => _numberRecommenDations;
            set => Set(ref _numberRecommenDations, value);
        }
    }
}
