// Stand-in for the AvalonEdit WPF text editor library (plain stand-in): the editing area and its caret.
using System;
using System.Windows.Controls;
using System.Windows.Data;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// The area of the editor: a text box that shows the document's text for editing, kept in step with
    /// <see cref="TextDocument.Text"/> both ways, and holds the caret. Its text view keeps the drawing hooks.
    /// </summary>
    public class TextArea : TextBox
    {
        public TextArea(TextDocument document)
        {
            Document = document;
            TextView = new TextView();
            Caret = new Caret(this);
            AcceptsReturn = true;
            AcceptsTab = true;
            HorizontalScrollBarVisibility = ScrollBarVisibility.Auto;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            SetBinding(TextProperty, new Binding(nameof(TextDocument.Text)) { Source = document, Mode = BindingMode.TwoWay, UpdateSourceTrigger = UpdateSourceTrigger.PropertyChanged });
        }

        public TextDocument Document { get; }

        public TextView TextView { get; }

        public Caret Caret { get; }
    }

    /// <summary>The insertion point of the text area: its text box's caret.</summary>
    public class Caret
    {
        private readonly TextArea _textArea;

        internal Caret(TextArea textArea)
        {
            _textArea = textArea;
        }

        /// <summary>The caret's place in the document, kept within the text.</summary>
        public int Offset
        {
            get => _textArea.CaretIndex;
            set => _textArea.CaretIndex = Math.Clamp(value, 0, _textArea.Document.TextLength);
        }

        /// <summary>Scrolls the text box to the caret's line (once the text box is laid out).</summary>
        public void BringCaretToView()
        {
            int line = _textArea.GetLineIndexFromCharacterIndex(_textArea.CaretIndex);
            if (line >= 0)
            {
                _textArea.ScrollToLine(line);
            }
        }
    }
}
