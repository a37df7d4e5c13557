/*
 * Formats a long byte count for WPF binding as a two-decimal figure with a B, KB, MB or GB unit;
 * any other value shows as "0 KB", and converting back gives 0.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace NorvoNia.Binding
{
    class BytesToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is long)
            {
                double bytes = (long)value;
                var suffix = new string[] { "B", "KB", "MB", "GB" };

                int i = 0;
                // Divides by 1024 until below 1024 or at GB: 1536 becomes "1.50 KB", and 5 TB
                // stays "5120.00 GB".
                while (bytes >= 1024 && i + 1 < suffix.Length)
                {
                    ++i;
                    bytes /= 1024;
                }
                
                return String.Format("{0:0.00} {1}", bytes, suffix[i]);
            }

            return "0 KB";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return 0;
        }
    }
}
