// Stand-in for the AvalonEdit WPF text editor library (plain stand-in): the document that holds the editor's text.
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>The text of the editor, divided into lines at "\r\n", "\n" and "\r"; a new text is announced by PropertyChanged.</summary>
    public class TextDocument : INotifyPropertyChanged
    {
        private string _text = string.Empty;
        private List<int> _lineStarts = new() { 0 };

        public event PropertyChangedEventHandler PropertyChanged;

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? string.Empty;
                _lineStarts = new List<int> { 0 };
                for (int i = 0; i < _text.Length; i++)
                {
                    if (_text[i] == '\r' && i + 1 < _text.Length && _text[i + 1] == '\n')
                    {
                        i++;
                    }

                    if (_text[i] == '\r' || _text[i] == '\n')
                    {
                        _lineStarts.Add(i + 1);
                    }
                }

                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Text)));
            }
        }

        public int TextLength => _text.Length;

        public int LineCount => _lineStarts.Count;

        /// <summary>
        /// The offset of a location, with line and column counted from 1; a column outside its line is moved to the
        /// line's start or end, and a line outside the document to its first or last line.
        /// </summary>
        public int GetOffset(TextLocation location)
        {
            int line = Math.Clamp(location.Line, 1, LineCount);
            int start = _lineStarts[line - 1];
            int end = line < LineCount ? _lineStarts[line] : _text.Length;
            while (end > start && (_text[end - 1] == '\n' || _text[end - 1] == '\r'))
            {
                end--;
            }

            return Math.Clamp(start + location.Column - 1, start, end);
        }
    }

    /// <summary>A line and column in a document, both counted from 1.</summary>
    public struct TextLocation
    {
        public TextLocation(int line, int column)
        {
            Line = line;
            Column = column;
        }

        public int Line { get; }

        public int Column { get; }
    }

    /// <summary>A line of a document, by its offsets.</summary>
    public class DocumentLine
    {
        public int Offset { get; }

        public int EndOffset { get; }
    }
}
