/*
 * A templated content control that carries a label and an optional hyperlink as dependency
 * properties, so its style can bind to them. After the template is applied, it looks in the
 * template part named "HyperlinkText" for a Hyperlink inline. It hooks that link so clicking it
 * opens the target URI through the operating system shell rather than inside the application.
 */
using Aml.Editor.ViewModels.Configuration;
using System;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;

namespace Aml.Editor.CustomControls
{
    public class DialogContentPart : ContentControl
    {
        

        #region Label

        /// <summary>
        /// Defaults to an empty string, so bindings never see null unless it is set explicitly.
        /// </summary>
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(DialogContentPart),
            new PropertyMetadata(""));

        public string Label
        {
            get
            {
                return (string)GetValue(LabelProperty);
            }
            set
            {
                SetValue(LabelProperty, value);
            }
        }
        #endregion

        #region Hypertext

        public static readonly DependencyProperty HypertextProperty = DependencyProperty.Register("Hypertext", typeof(string), typeof(DialogContentPart),
            new PropertyMetadata(""));

        public string Hypertext
        {
            get
            {
                return (string)GetValue(HypertextProperty);
            }
            set
            {
                SetValue(HypertextProperty, value);
            }
        }
        #endregion

        #region Hyperlink

        /// <summary>
        /// Defaults to null; navigation opens the URI carried by the click event, not this property
        /// read directly.
        /// </summary>
        public static readonly DependencyProperty HyperlinkProperty = DependencyProperty.Register("Hyperlink", typeof(Uri), typeof(DialogContentPart),
            new PropertyMetadata(null));

        public Uri Hyperlink
        {
            get
            {
                return (Uri)GetValue(HyperlinkProperty);
            }
            set
            {
                SetValue(HyperlinkProperty, value);
            }
        }
        #endregion

        #region WithHyperlink

        /// <summary>
        /// Off by default.
        /// </summary>
        public static readonly DependencyProperty WithHyperlinkProperty = DependencyProperty.Register("WithHyperlink", typeof(bool), typeof(DialogContentPart),
            new PropertyMetadata(false));

        public bool WithHyperlink
        {
            get
            {
                return (bool)GetValue(WithHyperlinkProperty);
            }
            set
            {
                SetValue(WithHyperlinkProperty, value);
            }
        }
        #endregion

        /// <summary>
        /// Makes WPF look up the default style keyed by this type in the theme resources; without
        /// it the control would use the ContentControl look and have no HyperlinkText part.
        /// </summary>
        static DialogContentPart()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(DialogContentPart), new FrameworkPropertyMetadata(typeof(DialogContentPart)));
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // If the template has no TextBlock named HyperlinkText, or it contains no Hyperlink
            // inline, nothing is wired and clicking does nothing. Only the first Hyperlink found
            // gets the handler.
            var hyperlinkTextBlock = GetTemplateChild("HyperlinkText") as TextBlock;
            Hyperlink? link = hyperlinkTextBlock?.Inlines.FirstOrDefault(n => n is Hyperlink) as Hyperlink;
            if (link != null)
            {
                // Runs again whenever a new template is applied, attaching to the link of that
                // template.
                link.RequestNavigate += Navigate_RequestNavigate;
            }
        
        }

        private void Navigate_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute hands the URI to the shell, which opens it with the system's default
            // handler such as a browser; without it a URL cannot be started as a process.
            Process.Start(new ProcessStartInfo { UseShellExecute = true, FileName = e.Uri.ToString() });
        }
    }
}
