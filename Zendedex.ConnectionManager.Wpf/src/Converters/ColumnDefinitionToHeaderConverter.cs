/*
 * Finds the column definition whose UnequalName equals the ConverterParameter in the bound
 * IColumnFilter's list. It returns that column's display name in upper case for a column header. A
 * null or empty list gives an empty string.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Zendedex.ConnectionManager.Wpf.Models;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ColumnDefinitionToHeaderConverter : IValueConverter
    {
        public ColumnDefinitionToHeaderConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var headerName = "";
            var key = parameter as string;
            var columns = (value as IColumnFilter).ColumnDefinitionsFilterList;
            if (columns != null)
            {
                if (columns.Count() > 0)
                {
                    // Upper-casing uses the invariant culture, so "Name" becomes "NAME" whatever
                    // the UI culture is. A matching column must exist in the list.
                    headerName = columns
                    .Where(c => c.ColumnDefinition.UnequalName == key)
                    .FirstOrDefault().ColumnDefinition.DisplayName.ToUpperInvariant();
                }
            }
            return headerName;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
