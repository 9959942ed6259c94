/*
 * Formats a byte count for display through a one-way WPF binding.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace QLogFetch.Models
{
    public class FileSizeConverter : IValueConverter
    {
        private const Int64 KILO = 1024;
        private const Int64 MEGA = KILO * KILO;
        private const Int64 GIGA = KILO * KILO * KILO;

        /// <summary>
        /// The value must be a boxed Int64. The largest unit it reaches is used with three
        /// decimals, so 1536 gives "1.500KB" and 1023 gives "1023B", and the decimal separator
        /// follows the current culture.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            Int64 bytes = (Int64)value;

            if (bytes >= GIGA)
            {
                return string.Format("{0:0.000}GB", bytes / (double)GIGA);
            }
                
            if (bytes >= MEGA)
            {
                return string.Format("{0:0.000}MB", bytes / (double)MEGA);
            }

            if (bytes >= KILO)
            {
                return string.Format("{0:0.000}KB", bytes / (double)KILO);
            }

            return string.Format("{0}B", bytes);
        }

        /// <summary>
        /// Throws, so bindings through this converter can only show values.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
