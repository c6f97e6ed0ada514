/*
 * Produces a cell's display text from a row dictionary, keyed by the ConverterParameter. The text
 * is the entry's ToString, and DateTime values are formatted by the Description extension instead.
 * A null row gives an empty string, and a null entry gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using Zendedex.ConnectionManager.Common.Utils;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ColumnDefinitionToCellContentConverter : IValueConverter
    {
        public ColumnDefinitionToCellContentConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var retVal = "";
            var key = parameter as string;
            if (value != null)
            {
                var dictionary = value as Dictionary<string, object>;
                // The key must exist in the dictionary, because otherwise the indexer throws
                // KeyNotFoundException.
                var item = (value as Dictionary<string, object>)[key];
                retVal = item?.ToString();
                if (item is DateTime)
                {
                    var val = (DateTime)item;
                    retVal = val.Description();
                }
                // In the Wks_InactivityPeriodOn column, the text "(No Shutdown)" is shown as
                // blank. Other columns keep that text as it is.
                if (key.Equals("Wks_InactivityPeriodOn") && retVal != null)
                {
                    if (retVal.Equals("(No Shutdown)"))
                        retVal = string.Empty;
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
