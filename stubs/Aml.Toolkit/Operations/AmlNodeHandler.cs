// Stand-in for the toolkit library (Aml.Toolkit), which no registry here serves: working replacement of its node handlers.
using System;
using Aml.Toolkit.ViewModel;

namespace Aml.Toolkit.Operations
{
    /// <summary>
    /// What the application does with nodes of its trees.
    /// </summary>
    public static class AmlNodeHandler
    {
        /// <summary>
        /// Handles a double click on a node; true when it was handled.
        /// </summary>
        public static Func<AMLNodeViewModel, bool> OnNodeDoubleClick { get; set; }
    }
}
