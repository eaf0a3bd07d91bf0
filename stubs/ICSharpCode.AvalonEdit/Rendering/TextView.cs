// Stand-in for the AvalonEdit WPF text editor library (plain stand-in): the text view, its visual lines and the hooks that draw on it.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel.Design;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>
    /// Shows a document as visual lines. This stand-in draws nothing and lays no lines out: <see cref="VisualLines"/>
    /// stays empty, so no point of the view lies on a document position and no segment covers a line.
    /// </summary>
    public class TextView : FrameworkElement
    {
        public static readonly RoutedEvent MouseHoverEvent =
            EventManager.RegisterRoutedEvent(nameof(MouseHover), RoutingStrategy.Bubble, typeof(MouseEventHandler), typeof(TextView));

        public static readonly RoutedEvent MouseHoverStoppedEvent =
            EventManager.RegisterRoutedEvent(nameof(MouseHoverStopped), RoutingStrategy.Bubble, typeof(MouseEventHandler), typeof(TextView));

        private static readonly ReadOnlyCollection<VisualLine> NoLines = new(new List<VisualLine>());

        public IList<IBackgroundRenderer> BackgroundRenderers { get; } = new List<IBackgroundRenderer>();

        public IList<IVisualLineTransformer> LineTransformers { get; } = new List<IVisualLineTransformer>();

        /// <summary>Services that the view's helpers register and look up.</summary>
        public ServiceContainer Services { get; } = new();

        public Vector ScrollOffset => new();

        public bool VisualLinesValid => VisualLines.Count > 0;

        public ReadOnlyCollection<VisualLine> VisualLines => NoLines;

        public event MouseEventHandler MouseHover
        {
            add => AddHandler(MouseHoverEvent, value);
            remove => RemoveHandler(MouseHoverEvent, value);
        }

        public event MouseEventHandler MouseHoverStopped
        {
            add => AddHandler(MouseHoverStoppedEvent, value);
            remove => RemoveHandler(MouseHoverStoppedEvent, value);
        }

        /// <summary>Raised when the visual lines are laid out anew.</summary>
        public event EventHandler VisualLinesChanged;

        /// <summary>The document position under a point of the view, or null when no visual line lies there.</summary>
        public TextViewPosition? GetPositionFloor(Point visualPosition) => null;

        /// <summary>Asks for the segment to be drawn again.</summary>
        public void Redraw(ISegment segment, DispatcherPriority priority)
        {
            Dispatcher.BeginInvoke(priority, new Action(InvalidateVisual));
        }
    }

    /// <summary>A laid-out line of the view: the document lines it shows.</summary>
    public class VisualLine
    {
        public DocumentLine FirstDocumentLine { get; }

        public DocumentLine LastDocumentLine { get; }
    }

    /// <summary>A piece of a visual line.</summary>
    public abstract class VisualLineElement
    {
    }

    /// <summary>What a line transformer works in while a visual line is built.</summary>
    public interface ITextRunConstructionContext
    {
    }

    /// <summary>The layer a background renderer draws on.</summary>
    public enum KnownLayer
    {
        Selection
    }

    /// <summary>Draws behind the text of a view; this stand-in draws nothing, so it calls no renderer.</summary>
    public interface IBackgroundRenderer
    {
    }

    /// <summary>Changes the elements of visual lines as they are built; this stand-in builds no lines.</summary>
    public interface IVisualLineTransformer
    {
    }

    /// <summary>Builds the geometry that covers text segments on the visual lines of a view.</summary>
    public class BackgroundGeometryBuilder
    {
        private readonly List<Rect> _rects = new();

        public bool AlignToWholePixels { get; set; }

        public double CornerRadius { get; set; }

        public void AddSegment(TextView textView, ISegment segment) => _rects.AddRange(GetRectsForSegment(textView, segment));

        /// <summary>The geometry of the added segments, or null when they cover no visual line.</summary>
        public Geometry CreateGeometry()
        {
            if (_rects.Count == 0)
            {
                return null;
            }

            var group = new GeometryGroup();
            foreach (Rect rect in _rects)
            {
                Rect r = AlignToWholePixels ? new Rect(Math.Round(rect.X), Math.Round(rect.Y), Math.Round(rect.Width), Math.Round(rect.Height)) : rect;
                group.Children.Add(new RectangleGeometry(r, CornerRadius, CornerRadius));
            }

            return group;
        }

        /// <summary>The rectangles the segment covers on the visual lines of the view: none, as the view lays out no lines.</summary>
        public static IEnumerable<Rect> GetRectsForSegment(TextView textView, ISegment segment) => new List<Rect>();
    }
}
