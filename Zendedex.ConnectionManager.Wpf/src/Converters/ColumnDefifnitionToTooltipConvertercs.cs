/*
 * Builds a cell tooltip from a row held as a string-keyed dictionary, with the ConverterParameter
 * naming the column key. Only DateTime entries get text, formatted by the Tooltip extension. Every
 * other case yields an empty string.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Zendedex.ConnectionManager.Common.Utils;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ColumnDefifnitionToTooltipConvertercs : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var retVal = string.Empty;

            var key = parameter as string;
            if (value != null)
            {
                // The key must exist in the dictionary, because otherwise the indexer throws
                // KeyNotFoundException.
                var item = (value as Dictionary<string, object>)[key];
                if (item is DateTime)
                {
                    var val = (DateTime)item;
                    retVal = val.Tooltip();
                }
            }
            return retVal;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
