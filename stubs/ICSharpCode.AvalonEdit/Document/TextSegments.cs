// Stand-in for the AvalonEdit WPF text editor library (plain stand-in): text segments and the collection that finds them by offset.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>A stretch of text: where it starts and how long it is.</summary>
    public interface ISegment
    {
    }

    public class TextSegment : ISegment
    {
        public int StartOffset { get; set; }

        public int Length { get; set; }

        public int EndOffset => StartOffset + Length;
    }

    /// <summary>
    /// Segments of a document, found by the offsets they cover. Enumerating goes over a copy, so segments may be
    /// removed while the collection is enumerated.
    /// </summary>
    public class TextSegmentCollection<T> : IEnumerable<T> where T : TextSegment
    {
        private readonly List<T> _segments = new();

        public TextSegmentCollection(TextDocument document)
        {
        }

        public void Add(T item) => _segments.Add(item);

        public bool Remove(T item) => _segments.Remove(item);

        /// <summary>The segments that share text with the stretch from <paramref name="offset"/> of <paramref name="length"/>, touching ends included.</summary>
        public IEnumerable<T> FindOverlappingSegments(int offset, int length) =>
            _segments.Where(s => s.StartOffset <= offset + length && s.EndOffset >= offset).OrderBy(s => s.StartOffset).ToList();

        /// <summary>The segments whose range holds <paramref name="offset"/>, their end included.</summary>
        public IEnumerable<T> FindSegmentsContaining(int offset) => FindOverlappingSegments(offset, 0);

        public IEnumerator<T> GetEnumerator() => _segments.ToList().GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
