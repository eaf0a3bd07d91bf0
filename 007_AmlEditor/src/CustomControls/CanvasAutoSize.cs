using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Aml.Editor.CustomControls
{
    /// <summary>
    /// A canvas that asks for the size its children take up, from its origin to their far right
    /// and bottom edges, so that a window sized to its content shows all of them.
    /// </summary>
    public class CanvasAutoSize : Canvas
    {
        protected override Size MeasureOverride(Size constraint)
        {
            base.MeasureOverride(constraint);

            var children = InternalChildren.OfType<UIElement>().ToList();
            if (children.Count == 0)
            {
                return new Size();
            }

            // A child without Left or Top stands at the origin on that axis.
            var width = children.Max(c => c.DesiredSize.Width + (double.IsNaN(GetLeft(c)) ? 0 : GetLeft(c)));
            var height = children.Max(c => c.DesiredSize.Height + (double.IsNaN(GetTop(c)) ? 0 : GetTop(c)));
            return new Size(Math.Max(0, width), Math.Max(0, height));
        }
    }
}
