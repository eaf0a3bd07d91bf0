// Stand-in for the editor maker's WPF toolkit Aml.Toolkit (plain stand-in): the adorner that draws internal links over a tree view.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Xml.Linq;
using Aml.Engine.CAEX;
using Aml.Toolkit.ViewModel;

namespace Aml.Toolkit.View
{
    /// <summary>
    /// Adorns an <see cref="AMLTreeView"/> with the lines of the internal links between its nodes:
    /// one line for each link of a node that shows its links, between the two interfaces' nodes
    /// where both are in view; the selected link is drawn thicker.
    /// </summary>
    public class TreeViewLinksAdorner : Adorner
    {
        public TreeViewLinksAdorner(AMLTreeView adornedElement) : base(adornedElement)
        {
            IsHitTestVisible = false;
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

        /// <summary>
        /// The editor asks for a new measure when the links have changed; they are drawn again.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            InvalidateVisual();
            return base.MeasureOverride(constraint);
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (AdornedElement is not AMLTreeView view || view.TreeViewModel is not { } tree)
            {
                return;
            }

            // The right end of the name of each node in view, by its element (a group stands for none).
            var ends = new Dictionary<XElement, Point>();
            var bounds = new Rect(view.RenderSize);
            foreach (var container in AMLTreeView.Containers(view).Where(container => container.IsVisible && container.DataContext is AMLNodeViewModel { CAEXNode: not null } and not AMLNodeGroupViewModel))
            {
                var header = container.Template?.FindName("PART_Header", container) as FrameworkElement ?? container;
                var end = header.TranslatePoint(new Point(header.ActualWidth, header.ActualHeight / 2), view);
                if (bounds.Contains(end))
                {
                    ends.TryAdd(((AMLNodeViewModel)container.DataContext).CAEXNode, end);
                }
            }

            var links = tree.LoadedNodes().OfType<AMLNodeWithClassReference>().Where(node => node.ShowLinks).SelectMany(node => node.Links).DistinctBy(link => link.Node);
            foreach (var link in links)
            {
                if (link.AInterface?.Node is { } a && link.BInterface?.Node is { } b && ends.TryGetValue(a, out var start) && ends.TryGetValue(b, out var end))
                {
                    var thickness = link.Node == tree.SelectedLink?.Node ? 3 : 1;
                    drawingContext.DrawLine(new Pen(Brushes.SteelBlue, thickness * ZoomFactor), start, end);
                }
            }
        }
    }
}
