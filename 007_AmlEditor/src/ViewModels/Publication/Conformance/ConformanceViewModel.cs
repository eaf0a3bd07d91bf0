/*
 * Base for one publication conformance category: subclasses run ConformanceCheck objects over an
 * AML file, Validate lets each check fill its Errors, and AddIssues copies them into the shared
 * review protocol, tags uncategorised ones and clears IsValid when a check is invalid. IsValid is
 * only ever lowered here, so each CheckConformance sets it to true before its checks.
 * CheckCompleted reports the finished run.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Aml.Engine.AmlObjects;
using Aml.Editor.MVVMBase;
using Aml.Editor.ViewModels.Publication.Conformance.Validation;

namespace Aml.Editor.ViewModels.Publication.Conformance
{
    public abstract class ConformanceViewModel : ViewModelBase
    {
        private bool _isApplicable;
        private bool _isValid;
        
        public bool IsApplicable
        {
            get => _isApplicable;
            set => Set(ref _isApplicable, value);
        }

        public ConformanceReviewProtocollViewModel ReviewProtokoll { get; set; }

        public bool IsValid
        {
            get => _isValid;
            set => Set(ref _isValid, value);
        }

        /// <summary>
        /// True on an empty protocol; any result other than exactly Verified, hints included, makes
        /// this false.
        /// </summary>
        public bool AllVerified => ReviewProtokoll.Reviews.All(x => x.ReviewResult == ReviewResultEnum.Verified);
        public bool AllValid => ReviewProtokoll.Reviews.All(x => (x.ReviewResult & ReviewResultEnum.Invalid) == 0);

        public string Name { get; }

        protected ConformanceViewModel(string name)
        {
            Name = name;
        }

        public event EventHandler CheckCompleted;

        public abstract void CheckConformance(IAMLFile file, DocumentTypeViewModel documentType);

        internal void Validate(IAMLFile file, ConformanceCheck check, string category)
        {
            check.Validate(file);
            AddIssues(check, category);
        }

        internal void AddIssues(ConformanceCheck check, string category)
        {
            // ReviewProtokoll must be assigned beforehand, or the first reported issue throws.
            check.Errors.ForEach(e =>
            {
                if(string.IsNullOrEmpty(e.Category)) e.Category = category;
                ReviewProtokoll.AddIssue(e);
            });
            
            if(!check.IsValid) 
                IsValid = false;
        }

        protected void RaiseCheckCompleted()
        {
            CheckCompleted?.Invoke(this, EventArgs.Empty);
        }
        
        protected static void MaybeAdd<T>(T obj, ICollection<T> objList)
        {
            if (obj != null)
                objList.Add(obj);
        }
    }
}
