// Stand-in for the AvalonEdit WPF text editor library (plain stand-in): caret movement over words and symbols.
using System.Windows.Documents;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>Where the caret may stop.</summary>
    public enum CaretPositioningMode
    {
        /// <summary>At the start and end of words and around each symbol.</summary>
        WordBorderOrSymbol
    }

    public static class TextUtilities
    {
        private enum CharKind
        {
            Space,
            Word,
            Symbol
        }

        /// <summary>The next caret stop from <paramref name="offset"/> in <paramref name="direction"/>, or -1 when there is none.</summary>
        public static int GetNextCaretPosition(TextDocument document, int offset, LogicalDirection direction, CaretPositioningMode mode)
        {
            string text = document.Text;
            int step = direction == LogicalDirection.Forward ? 1 : -1;
            for (int position = offset + step; position >= 0 && position <= text.Length; position += step)
            {
                CharKind? before = position > 0 ? KindOf(text[position - 1]) : null;
                CharKind? after = position < text.Length ? KindOf(text[position]) : null;
                bool border = before == CharKind.Symbol || after == CharKind.Symbol ||
                              (before == CharKind.Word) != (after == CharKind.Word);
                if (border)
                {
                    return position;
                }
            }

            return -1;
        }

        private static CharKind KindOf(char c) =>
            char.IsWhiteSpace(c) ? CharKind.Space : char.IsLetterOrDigit(c) || c == '_' ? CharKind.Word : CharKind.Symbol;
    }
}
