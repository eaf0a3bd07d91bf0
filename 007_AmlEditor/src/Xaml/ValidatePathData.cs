using System;
using System.Windows.Markup;

namespace Aml.Editor.Xaml
{
    /// <summary>
    /// Gives the symbol of a library with errors.
    /// </summary>
    public class ValidatePathData : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return StatusHelper.InvalidGeometry;
        }
    }
}
