/*
 * Looks up the MinColumnWidth of the column whose UnequalName equals the ConverterParameter, and
 * returns it multiplied by 1.5 as a double. A null value or an empty list gives 0.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Zendedex.ConnectionManager.Wpf.Models;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ColumnDefinitionToMinWidthConverter : IValueConverter
    {
        public ColumnDefinitionToMinWidthConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            int minWidth = 0;
            if (value != null)
            {
                var key = parameter as string;
                IColumnFilter test = value as IColumnFilter;
                // The null-conditional check treats a null list the same as an empty one.
                if (test.ColumnDefinitionsFilterList?.Count > 0)
                {
                    minWidth = test.ColumnDefinitionsFilterList.ToList()
                    .Where(c => c.ColumnDefinition.UnequalName == key)
                    .FirstOrDefault().ColumnDefinition.MinColumnWidth;
                }
            }
            // The int is widened to double before the multiplication. For example, a
            // MinColumnWidth of 80 yields 120.0.
            return minWidth * 1.5;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
