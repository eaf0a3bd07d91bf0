using System;
using System.Windows;
using System.Windows.Markup;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Gives the visibility written in the page, e.g. {ConvertVisibility Visibility=Collapsed}.
    /// </summary>
    public class ConvertVisibility : MarkupExtension
    {
        public Visibility Visibility { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return Visibility;
        }
    }
}
