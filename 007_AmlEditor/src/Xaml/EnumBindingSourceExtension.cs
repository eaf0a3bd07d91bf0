/*
 * XAML markup extension that yields the members of an enum type as an items source, leaving out
 * any member named "None". For a nullable enum type it returns a typed array with one extra
 * leading slot, which keeps the enum's default (zero) value, placed ahead of the members.
 */
using System;
using System.Linq;
using System.Windows.Markup;

namespace Aml.Editor.Xaml
{
    public class EnumBindingSourceExtension : MarkupExtension
    {
        private Type _enumType;
        public Type EnumType
        {
            get { return this._enumType; }
            set
            {
                // Setting the same type again does nothing. Null is accepted and clears the type,
                // while a non-enum type throws. Nullable<T> is unwrapped first, so T? passes the
                // check.
                if (value != this._enumType)
                {
                    if (null != value)
                    {
                        Type enumType = Nullable.GetUnderlyingType(value) ?? value;
                        if (!enumType.IsEnum)
                            throw new ArgumentException("Type must be for an Enum.");
                    }

                    this._enumType = value;
                }
            }
        }

        public EnumBindingSourceExtension() { }

        public EnumBindingSourceExtension(Type enumType)
        {
            this.EnumType = enumType;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            if (null == this._enumType)
                throw new InvalidOperationException("The EnumType must be specified.");

            Type actualEnumType = Nullable.GetUnderlyingType(this._enumType) ?? this._enumType;
            // The filter compares member names as text, so a member whose name is "None" is
            // removed whatever its numeric value.
            object[] enumValues = Enum.GetValues(actualEnumType).Cast<object>().Where(o=>o.ToString() != "None").ToArray();

            if (actualEnumType == this._enumType)
                return enumValues;

            // Example: for a nullable enum with members A, None and B, the filtered values are A
            // and B. The returned array then has three slots: the default value at index 0,
            // followed by A and B.
            Array tempArray = Array.CreateInstance(actualEnumType, enumValues.Length + 1);
            enumValues.CopyTo(tempArray, 1);
            return tempArray;
        }
    }
}
