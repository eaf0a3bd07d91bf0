// Stand-in for the editor maker's WPF toolkit Aml.Toolkit (plain stand-in): the adorner that draws internal links over a tree view.
using System.Windows.Documents;
using Aml.Engine.CAEX;

namespace Aml.Toolkit.View
{
    /// <summary>Adorns an <see cref="AMLTreeView"/> with the lines of the internal links between its nodes; it draws nothing here.</summary>
    public class TreeViewLinksAdorner : Adorner
    {
        public TreeViewLinksAdorner(AMLTreeView adornedElement) : base(adornedElement)
        {
        }

        /// <summary>The zoom factor of the editor's views, which the link lines are scaled by.</summary>
        public static double ZoomFactor { get; set; } = 1.0;

        /// <summary>
        /// Makes the link the selected link of the tree that the adorned view shows, and redraws.
        /// </summary>
        public void SelectInternalLink(InternalLinkType link)
        {
            var command = (AdornedElement as AMLTreeView)?.TreeViewModel?.SelectLinkCommand;
            if (command?.CanExecute(link) == true)
            {
                command.Execute(link);
            }

            InvalidateVisual();
        }
    }
}
