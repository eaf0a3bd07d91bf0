/*
 * Gives a binding target the AML editions that may be chosen, capped by a static edition that is
 * set outside this converter.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Aml.Engine.Services.Model;

namespace Aml.Editor.Xaml
{
    public class AMLEditionEnumConverter : IValueConverter
    {
        /// <summary>
        /// Upper bound for the returned editions, shared by all instances because it is static.
        /// Comparison follows enum order, and Developer is always excluded even when it ranks below
        /// the bound.
        /// </summary>
        public static AMLEditionEnum CurrentEdition;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            //derive all AMLEditionEnum values lesser or equal CurrentEdition:
            return Enum.GetValues(typeof(AMLEditionEnum)).Cast<AMLEditionEnum>().Where(o => o != AMLEditionEnum.Developer && o <= CurrentEdition).ToArray();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
