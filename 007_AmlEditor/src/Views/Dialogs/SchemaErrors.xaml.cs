/*
 * Shows the CAEX document's XML in an AvalonEdit editor and validates it against the document's
 * schema set, listing each error in ErrorLog and underlining its location with a red zigzag. The
 * constructor loads the text, registers the nested TextMarkerService as renderer and service, and
 * runs Validate() once. Validate() feeds each schema or parse error to DisplayValidationError,
 * which turns its line and column into a marker, and adds a "Line N:" entry that
 * ErrorList_SelectionChanged parses back to move the caret. Hovering over a marker opens one
 * tooltip with its message. SaveButton_Click re-parses the edited text as CAEX before writing it
 * to a chosen file.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Schema;
using Aml.Engine.CAEX;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using MahApps.Metro.Controls;
using Microsoft.Win32;

namespace Aml.Editor.Views.Dialogs;

/// <summary>
/// Interaction logic for SchemaErrors.xaml
/// </summary>
public partial class SchemaErrors : MetroWindow, INotifyPropertyChanged
{
    /// <summary>
    /// Document whose SchemaManager supplies the schema set; it must be assigned before Validate()
    /// runs.
    /// </summary>
    private readonly CAEXDocument _source;
    private readonly TextMarkerService _textMarkerService;
    /// <summary>
    /// The open tooltip, or null; at most one exists, and ToolTipClosed resets it.
    /// </summary>
    private ToolTip _toolTip;

    public SchemaErrors(CAEXDocument document)
    {
        InitializeComponent();

        DataContext = this;

        // The text goes in before the marker service is built, so the service's segment collection
        // tracks this document's content.
        textEditor.Text = document.XDocument.ToString();

        _textMarkerService = new TextMarkerService(textEditor);

        TextView textView = textEditor.TextArea.TextView;

        // One object both paints the underlines and is registered as a service, so Validate can
        // fetch it through the editor's GetService.
        textView.BackgroundRenderers.Add(_textMarkerService);
        textView.LineTransformers.Add(_textMarkerService);
        textView.Services.AddService(typeof(TextMarkerService), _textMarkerService);

        textView.MouseHover += MouseHover;
        textView.MouseHoverStopped += TextEditorMouseHoverStopped;

        textView.VisualLinesChanged += VisualLinesChanged;

        // Validate() reads _source.SchemaManager, so this assignment has to come before the call
        // below.
        _source = document;

        Validate();
    }

    /// <summary>
    /// Routed command labelled "Validate XML", bound to Ctrl+Shift+A.
    /// </summary>
    public static ICommand ValidateCommand { get; } = new RoutedUICommand
    (
            "Validate XML",
            "Validate",
            typeof(SchemaErrors),
            new InputGestureCollection()
    {
        new KeyGesture(Key.A, ModifierKeys.Control | ModifierKeys.Shift),
    }
    );

    /// <summary>
    /// Validate() replaces this collection on every run, so it raises PropertyChanged for bindings
    /// to pick up the new instance.
    /// </summary>
    public ObservableCollection<Tuple<string, string>> ErrorLog { get; set; }

    public event PropertyChangedEventHandler PropertyChanged;

    private void CloseButton_Click(object sender, RoutedEventArgs e)
    {
        Close();
    }

    private void MouseHover(object sender, MouseEventArgs e)
    {
        // Adds the scroll offset because GetPositionFloor expects visual coordinates rather than
        // coordinates in the visible area.
        TextViewPosition? pos = textEditor.TextArea.TextView.GetPositionFloor(e.GetPosition(textEditor.TextArea.TextView) + textEditor.TextArea.TextView.ScrollOffset);
        if (pos == null)
        {
            return;
        }

        TextLocation textLocation = pos.Value.Location;
        int offset = textEditor.Document.GetOffset(textLocation);

        TextMarkerService.TextMarker marker = _textMarkerService.GetMarkersAtOffset(offset).FirstOrDefault(marker => marker.ToolTip != null);
        if (marker == null)
        {
            return;
        }

        // Leaves an open tooltip alone; a new one appears only after ToolTipClosed has set the
        // field back to null.
        if (_toolTip != null)
        {
            return;
        }

        _toolTip = new ToolTip();
        _toolTip.Closed += ToolTipClosed;
        _toolTip.PlacementTarget = this;
        _toolTip.Content = new TextBlock
        {
            Text = marker.ToolTip,
            TextWrapping = TextWrapping.Wrap
        };
        _toolTip.IsOpen = true;

        e.Handled = true;
    }

    private void ToolTipClosed(object sender, RoutedEventArgs e)
    {
        _toolTip = null;
    }

    /// <summary>
    /// Closing the tooltip raises Closed, and ToolTipClosed then clears the field.
    /// </summary>
    private void TextEditorMouseHoverStopped(object sender, MouseEventArgs e)
    {
        if (_toolTip == null)
        {
            return;
        }

        _toolTip.IsOpen = false;
        e.Handled = true;
    }

    /// <summary>
    /// Scrolling or re-layout closes the tooltip, because the text it points at may have moved.
    /// </summary>
    private void VisualLinesChanged(object sender, EventArgs e)
    {
        if (_toolTip == null)
        {
            return;
        }

        _toolTip.IsOpen = false;
    }

    /// <summary>
    /// Clears the markers and only checks that the text is well-formed XML; a parse error is marked
    /// but not added to ErrorLog.
    /// </summary>
    private void Validate(object sender, ExecutedRoutedEventArgs e)
    {
        TextMarkerService service = (TextMarkerService)((IServiceProvider)textEditor).GetService(typeof(TextMarkerService));
        if (service != null)
        {
            service.Clear();
        }

        // A null XmlResolver stops LoadXml from resolving external resources.
        XmlDocument xmlDocument = new XmlDocument()
        {
            XmlResolver = null
        };

        try
        {
            xmlDocument.LoadXml(textEditor.Document.Text);
        }
        catch (XmlException ex)
        {
            DisplayValidationError(ex.Message, ex.LinePosition, ex.LineNumber);
        }
    }

    private void Validate()
    {
        ErrorLog = new ObservableCollection<Tuple<string, string>>();
        PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(ErrorLog)));

        try
        {
            TextMarkerService service = (TextMarkerService)((IServiceProvider)textEditor).GetService(typeof(TextMarkerService));
            if (service != null)
            {
                service.Clear();
            }

            var settings = new XmlReaderSettings
            {
                ValidationType = ValidationType.Schema,
                Schemas = _source.SchemaManager.SchemaSet,
                IgnoreWhitespace = true,
                IgnoreComments = true,
                IgnoreProcessingInstructions = true
            };

            settings.ValidationEventHandler += (o, e) =>
            {
                // Removes the namespace phrase from each message so the list entries stay short.
                string msg = e.Message.Replace("in namespace 'http://www.dke.de/CAEX'", "");

                DisplayValidationError(msg, e.Exception.LinePosition, e.Exception.LineNumber);
                // The "Line N:" prefix is the format ErrorList_SelectionChanged parses to find the
                // line.
                ErrorLog.Add(new Tuple<string, string>($"Line {e.Exception.LineNumber}:", msg));
            };

            XmlReader xmlReader = XmlReader.Create(new StringReader(textEditor.Document.Text), settings);

            // Reading the whole stream is what drives validation; each schema error arrives
            // through the handler above instead of being thrown.
            while (xmlReader.Read())
            {
                // Nothing to do 
            }
        }
        catch (XmlSchemaValidationException)
        {
            //Caught in the Validation Event handler
        }
        catch (XmlException ex)
        {
            DisplayValidationError(ex.Message, ex.LinePosition, ex.LineNumber);
            ErrorLog.Add(new Tuple<string, string>($"Line {ex.LineNumber}:", ex.Message));
        }
    }

    /// <summary>
    /// Marks an error from the word at its line and column through the next word or symbol border.
    /// Line numbers outside the document are ignored.
    /// </summary>
    private void DisplayValidationError(string message, int linePosition, int lineNumber)
    {
        if (lineNumber < 1 || lineNumber > textEditor.Document.LineCount)
        {
            return;
        }

        int startOffset = textEditor.Document.GetOffset(new TextLocation(lineNumber, linePosition));

        // A negative result means no further caret stop exists, so the marker runs to the end of
        // the text.
        int endOffset = TextUtilities.GetNextCaretPosition(textEditor.Document, startOffset, LogicalDirection.Forward, CaretPositioningMode.WordBorderOrSymbol);
        if (endOffset < 0)
        {
            endOffset = textEditor.Document.TextLength;
        }

        int length = endOffset - startOffset;

        // Short markers are widened to two characters unless the text ends first, e.g. start 100
        // and end 101 give length 1, which becomes 2 if at least two characters remain.
        if (length < 2)
        {
            length = Math.Min(2, textEditor.Document.TextLength - startOffset);
        }

        _textMarkerService.Create(startOffset, length, message);
    }

    private void ErrorList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.AddedItems != null && e.AddedItems.Count > 0)
        {
            if (e.AddedItems[0] is Tuple<string, string> selectedError)
            {
                string linePosition = Regex.Match(selectedError.Item1, @"\d+").Value;

                if (string.IsNullOrEmpty(linePosition) == false)
                {
                    if (int.TryParse(linePosition, out int number))
                    {
                        if (number >= 1 && number <= textEditor.Document.LineCount)
                        {
                            // Places the caret at the start of that line and scrolls it into view.
                            int offset = textEditor.Document.GetOffset(new TextLocation(number, 0));

                            textEditor.TextArea.Caret.Offset = offset;

                            textEditor.TextArea.Caret.BringCaretToView();
                        }
                    }
                }
            }
        }
    }

    private void ValidateButton_Click(object sender, RoutedEventArgs e)
    {
        this.Validate();
    }

    private void SaveButton_Click(object sender, RoutedEventArgs e)
    {
        // Parsing the edited text as CAEX first means invalid text shows an error box and no save
        // dialog opens.
        byte[] byteArray = Encoding.UTF8.GetBytes(this.textEditor.Document.Text);

        CAEXDocument aml;
        try
        {
            aml = CAEXDocument.LoadFromStream(new MemoryStream(byteArray), false);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
            return;
        }

        SaveFileDialog sfd = new SaveFileDialog()
        {
            DefaultExt = "aml",
            Filter = "AML Files (*.aml)|*.aml",
            Title = "Save current document as AML file."
        };

        // A null or false result means the dialog was cancelled, and nothing is written.
        bool? exportSuccess = sfd.ShowDialog();

        if (exportSuccess == null || exportSuccess.Value == false)
        {
            return;
        }

        try
        {
            aml.SaveToFile(sfd.FileName, true);
        }
        catch (Exception ex)
        {
            MessageBox.Show(ex.Message, "AMLEditor", MessageBoxButton.OK, MessageBoxImage.Error);
        }
    }

    /// <summary>
    /// Renders squiggly underlines below the text segments of validation errors.
    /// </summary>
    public class TextMarkerService : IBackgroundRenderer, IVisualLineTransformer
    {
        /// <summary>
        /// Segments in this collection belong to the editor's document.
        /// </summary>
        private readonly TextSegmentCollection<TextMarker> _markers;
        private readonly TextEditor _textEditor;

        public TextMarkerService(TextEditor textEditor)
        {
            _textEditor = textEditor;
            _markers = new TextSegmentCollection<TextMarker>(textEditor.Document);
        }

        public void Draw(TextView textView, DrawingContext drawingContext)
        {
            if (_markers == null || textView.VisualLinesValid == false)
            {
                return;
            }

            ReadOnlyCollection<VisualLine> visualLines = textView.VisualLines;
            if (visualLines.Count == 0)
            {
                return;
            }

            // Only markers that overlap the document range of the visible lines are painted.
            int start = visualLines.First().FirstDocumentLine.Offset;
            int end = visualLines.Last().LastDocumentLine.EndOffset;

            foreach (TextMarker marker in _markers.FindOverlappingSegments(start, end - start))
            {
                // Create never sets a background colour, so this fill runs only for markers whose
                // BackgroundColor was set elsewhere.
                if (marker.BackgroundColor != null)
                {
                    var geoBuilder = new BackgroundGeometryBuilder()
                    {
                        AlignToWholePixels = true,
                        CornerRadius = 3
                    };

                    geoBuilder.AddSegment(textView, marker);
                    Geometry geometry = geoBuilder.CreateGeometry();
                    if (geometry != null)
                    {
                        var color = new SolidColorBrush(marker.BackgroundColor.Value);
                        color.Freeze();

                        drawingContext.DrawGeometry(color, null, geometry);
                    }
                }

                foreach (Rect rect in BackgroundGeometryBuilder.GetRectsForSegment(textView, marker))
                {
                    Point startPoint = rect.BottomLeft;
                    Point endPoint = rect.BottomRight;

                    Pen usedPen = new Pen(new SolidColorBrush(marker.MarkerColor), 1);
                    usedPen.Freeze();

                    double offset = 2.5;

                    // One point every 2.5 pixels with a minimum of 4; e.g. a 20-pixel-wide
                    // rectangle gives (int)(20 / 2.5) + 1 = 9 points.
                    int count = Math.Max((int)((endPoint.X - startPoint.X) / offset) + 1, 4);

                    StreamGeometry geometry = new StreamGeometry();

                    using (StreamGeometryContext ctx = geometry.Open())
                    {
                        ctx.BeginFigure(startPoint, false, false);
                        ctx.PolyLineTo(CreatePoints(startPoint, offset, count).ToArray(), true, false);
                    }

                    geometry.Freeze();

                    drawingContext.DrawGeometry(Brushes.Transparent, usedPen, geometry);

                    // The break limits the zigzag to the first rectangle of each marker, so a
                    // marker spanning several lines is underlined only on its first.
                    break;
                }
            }
        }

        /// <summary>
        /// Markers are drawn in the selection layer.
        /// </summary>
        public KnownLayer Layer => KnownLayer.Selection;

        public void Transform(ITextRunConstructionContext context, IList<VisualLineElement> elements)
        {
        }

        private static IEnumerable<Point> CreatePoints(Point start, double offset, int count)
        {
            for (int i = 0; i < count; i++)
            {
                // Every second point is raised by the step size, so the line zigzags 2.5 pixels
                // above the baseline: (x, y), (x+2.5, y-2.5), (x+5, y), and so on.
                yield return new Point(start.X + (i * offset), start.Y - (((i + 1) % 2 == 0) ? offset : 0));
            }
        }

        public void Clear()
        {
            // A copy is enumerated, so removing from the TextSegmentCollection does not disturb
            // the iteration.
            foreach (TextMarker marker in _markers.ToList())
            {
                Remove(marker);
            }
        }

        /// <summary>
        /// Redraws only when the marker was actually in the collection.
        /// </summary>
        private void Remove(TextMarker marker)
        {
            if (_markers.Remove(marker))
            {
                Redraw(marker);
            }
        }

        private void Redraw(ISegment segment)
        {
            _textEditor.TextArea.TextView.Redraw(segment, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Adds a red marker with the message as its tooltip and redraws its segment so it appears
        /// at once.
        /// </summary>
        public void Create(int offset, int length, string message)
        {
            var marker = new TextMarker(offset, length);
            _markers.Add(marker);

            marker.MarkerColor = Colors.Red;
            marker.ToolTip = message;

            Redraw(marker);
        }

        /// <summary>
        /// Returns an empty sequence rather than null, so callers such as MouseHover can use
        /// FirstOrDefault on it directly.
        /// </summary>
        public IEnumerable<TextMarker> GetMarkersAtOffset(int offset)
        {
            IEnumerable<TextMarker> textMarkers = _markers?.FindSegmentsContaining(offset);

            return textMarkers ?? Enumerable.Empty<TextMarker>();
        }

        public sealed class TextMarker : TextSegment
        {
            public TextMarker(int startOffset, int length)
            {
                StartOffset = startOffset;
                Length = length;
            }

            public Color? BackgroundColor { get; set; }
            public Color MarkerColor { get; set; }
            public string ToolTip { get; set; }
        }
    }
}
