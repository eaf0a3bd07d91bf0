/*
 * Maps enum values to the text of their DescriptionAttribute and back, falling back to the value's
 * ToString, or to the enum's default with a failure flag, when no description matches.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Aml.Editor.ViewModels.PropertyEditor
{
    public static class AttributeReader
    {
        /// <summary>
        /// Null gives an empty string; otherwise the field named by ToString is read, and its first
        /// description is returned, or the ToString text when it has none.
        /// </summary>
        public static string DescriptionAttr<T>(this T source)
        {
            if (source == null)
                return string.Empty ;
            var fi = source.GetType().GetField(source.ToString());

            if (fi == typeof(AttributeDataTypeEnum) && (source as string) == "Null")
                return null;

            var att =
                fi?.GetCustomAttributes(typeof(DescriptionAttribute), false) as DescriptionAttribute[];

            if (att != null && att.Length > 0)
                return att[0].Description;

            return source.ToString();
        }

        /// <summary>
        /// Throws for a non-enum type. An empty description for AttributeDataTypeEnum is read as
        /// "Null". No match returns default(T) with isValid false, and two fields sharing a
        /// description make SingleOrDefault throw.
        /// </summary>
        public static T GetEnumValueFromDescription<T>(this string description, out bool isValid)
        {
            isValid = true;
            Type type = typeof(T);
            if (!type.IsEnum) throw new ArgumentException("Not enum type");
            if (type == typeof(AttributeDataTypeEnum) && string.IsNullOrEmpty(description))
                description = "Null";

            var enumDescription = type.GetFields()
                .SelectMany(f => f.GetCustomAttributes(typeof(DescriptionAttribute), false),
                    (f, a) => new {Field = f, Att = a}).SingleOrDefault(a => ((DescriptionAttribute) a.Att).Description ==
                                                                             description);
            if (enumDescription == null)
                isValid = false;
            if (enumDescription != null)
                return (T) enumDescription.Field.GetRawConstantValue();
            return default(T);
        }
    }
}
