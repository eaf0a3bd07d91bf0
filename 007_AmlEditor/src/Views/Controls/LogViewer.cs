using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace Aml.Editor.Views.Controls
{
    /// <summary>
    /// A read-only log that long-running dialogs write to, line by line, each piece of text in a
    /// style of <see cref="StringStyleEnum"/>. It may be written to from any thread; the text is
    /// added on its own thread.
    /// </summary>
    public class LogViewer : RichTextBox
    {
        private readonly Paragraph _paragraph = new Paragraph();

        public LogViewer()
        {
            IsReadOnly = true;
            VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
            Document = new FlowDocument(_paragraph);
        }

        /// <summary>
        /// Adds the text to the current line.
        /// </summary>
        public void Write(string text, StringStyleEnum style = StringStyleEnum.normal)
        {
            Dispatcher.Invoke(() => _paragraph.Inlines.Add(StyledRun(text, style)));
        }

        /// <summary>
        /// Adds the text and ends the line.
        /// </summary>
        public void WriteLine(string text, StringStyleEnum style = StringStyleEnum.normal)
        {
            Dispatcher.Invoke(() =>
            {
                _paragraph.Inlines.Add(StyledRun(text, style));
                _paragraph.Inlines.Add(new LineBreak());
                ScrollToEnd();
            });
        }

        private static Run StyledRun(string text, StringStyleEnum style)
        {
            var run = new Run(text);
            switch (style)
            {
                case StringStyleEnum.label:
                    run.FontWeight = FontWeights.SemiBold;
                    break;
                case StringStyleEnum.header1:
                    run.FontWeight = FontWeights.Bold;
                    run.FontSize = 16;
                    break;
                case StringStyleEnum.errorHeader:
                    run.FontWeight = FontWeights.Bold;
                    run.Foreground = Brushes.Red;
                    break;
                case StringStyleEnum.errorText:
                    run.Foreground = Brushes.Red;
                    break;
                case StringStyleEnum.stats:
                    run.FontStyle = FontStyles.Italic;
                    break;
            }

            return run;
        }
    }
}
