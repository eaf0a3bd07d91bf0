/*
 * Shows an element only when the bound document type view model reports that the document type
 * given as the converter parameter is possible for it. Any other bound value, or a parameter that
 * is not a DocumentTypeEnum, collapses the element.
 */
using Aml.Editor.ViewModels.Publication.Conformance;
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace Aml.Editor.Xaml
{
    public class DocumentTypeVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not DocumentTypeViewModel doc)
            {
                return Visibility.Collapsed;
            }

            DocumentTypeEnum docEnum;
            // The parameter must be a DocumentTypeEnum value itself; a string naming the member is
            // not parsed, so it collapses the element.
            if (parameter is DocumentTypeEnum)
            {
                docEnum = (DocumentTypeEnum) parameter;
            }
            else
            {
                return Visibility.Collapsed;
            }

            // The decision about which types are possible stays in the view model; this converter
            // only maps its answer to Visible or Collapsed.
            return doc.IsPossibleDocumentType(docEnum) ? Visibility.Visible : Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
