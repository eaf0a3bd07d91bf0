// Stand-in for the CAEX engine library (Aml.Engine), which no registry here serves: a working replacement.
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Aml.Engine.Resources
{
    /// <summary>
    /// An enum converter that shows an enum value as the text of its [Description] attribute
    /// and parses that text back; values without a description use their name.
    /// </summary>
    public class EnumDescriptionTypeConverter : EnumConverter
    {
        public EnumDescriptionTypeConverter(Type type) : base(type)
        {
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType().IsEnum)
            {
                // an enum value may stand under several names (aliases): any of them may carry the description
                var description = value.GetType().GetFields(BindingFlags.Public | BindingFlags.Static)
                    .Where(field => Equals(field.GetValue(null), value))
                    .Select(field => field.GetCustomAttribute<DescriptionAttribute>())
                    .FirstOrDefault(attribute => attribute != null);
                if (description != null)
                {
                    return description.Description;
                }
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value is string text)
            {
                foreach (var field in EnumType.GetFields(BindingFlags.Public | BindingFlags.Static))
                {
                    if (field.GetCustomAttribute<DescriptionAttribute>()?.Description == text)
                    {
                        return field.GetValue(null);
                    }
                }
            }
            return base.ConvertFrom(context, culture, value);
        }
    }
}
