// Stand-in for the AvalonEdit WPF text editor library (plain stand-in): the text editor control.
using System;
using System.Windows;
using System.Windows.Controls;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// Edits the text of a <see cref="TextDocument"/> in its text area, which it shows; services registered with its
    /// text view are found through <see cref="IServiceProvider.GetService"/>.
    /// </summary>
    public class TextEditor : ContentControl, IServiceProvider
    {
        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register(nameof(ShowLineNumbers), typeof(bool), typeof(TextEditor));

        /// <summary>The name of the highlighting the text is shown with, e.g. "XML".</summary>
        public static readonly DependencyProperty SyntaxHighlightingProperty =
            DependencyProperty.Register(nameof(SyntaxHighlighting), typeof(object), typeof(TextEditor));

        public TextEditor()
        {
            TextArea = new TextArea(new TextDocument());
            Content = TextArea;
        }

        public TextArea TextArea { get; }

        public TextDocument Document => TextArea.Document;

        public string Text
        {
            get => Document.Text;
            set => Document.Text = value;
        }

        public bool ShowLineNumbers
        {
            get => (bool)GetValue(ShowLineNumbersProperty);
            set => SetValue(ShowLineNumbersProperty, value);
        }

        public object SyntaxHighlighting
        {
            get => GetValue(SyntaxHighlightingProperty);
            set => SetValue(SyntaxHighlightingProperty, value);
        }

        object IServiceProvider.GetService(Type serviceType) => TextArea.TextView.Services.GetService(serviceType);
    }

    /// <summary>A place in the text view, as a document location.</summary>
    public struct TextViewPosition
    {
        public TextLocation Location { get; }
    }
}
