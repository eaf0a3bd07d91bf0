// Stand-in for the AvalonEdit WPF text editor library (plain stand-in): the editing area and its caret.
using System;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>The area of the editor that shows the document in its text view and holds the caret.</summary>
    public class TextArea : Control
    {
        public TextArea(TextDocument document)
        {
            Document = document;
            TextView = new TextView();
            Caret = new Caret(this);
        }

        public TextDocument Document { get; }

        public TextView TextView { get; }

        public Caret Caret { get; }
    }

    /// <summary>The insertion point of the text area.</summary>
    public class Caret
    {
        private readonly TextArea _textArea;
        private int _offset;

        internal Caret(TextArea textArea)
        {
            _textArea = textArea;
        }

        /// <summary>The caret's place in the document, kept within the text.</summary>
        public int Offset
        {
            get => Math.Min(_offset, _textArea.Document.TextLength);
            set => _offset = Math.Clamp(value, 0, _textArea.Document.TextLength);
        }

        /// <summary>Scrolls the caret into view; here the text view is brought into view.</summary>
        public void BringCaretToView() => _textArea.TextView.BringIntoView();
    }
}
