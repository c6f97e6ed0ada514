/*
 * Reports a fixed width of 300 for any bound value and yields null on ConvertBack.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Zendedex.ConnectionManager.Wpf.Models;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ColumnActualWidthToSettingsConverter : IValueConverter
    {
        public ColumnActualWidthToSettingsConverter() { }

        IColumnFilter columnFilter;
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast gives null for a value that is not an IColumnFilter, and nothing here reads
            // the stored field.
            columnFilter = value as IColumnFilter;

            // The result does not depend on the value, so any change in the bound data still gives
            // 300.
            return 300;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
