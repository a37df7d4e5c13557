using System;
using System.Globalization;
using System.Windows.Data;
using TranslationByMarkupExtension;

namespace NorvoNia.Binding
{
    /// <summary>
    /// Shows the translation of a bound key; a null key shows nothing.
    /// </summary>
    public class TranslationConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? "" : TranslationManager.Instance.Translate(value.ToString());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
