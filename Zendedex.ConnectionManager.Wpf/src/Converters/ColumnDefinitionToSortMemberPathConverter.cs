/*
 * Returns the InternalName of the column at the index given by the ConverterParameter, for use as
 * a sort member path. An empty list gives an empty string.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Zendedex.ConnectionManager.Wpf.Models;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    public class ColumnDefinitionToSortMemberPathConverter : IValueConverter
    {
        public ColumnDefinitionToSortMemberPathConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var sortBy = "";
            int columnIndex = 0;
            // An unparsable parameter leaves columnIndex at 0, so the first column is used. For
            // example, "2" picks the third column, and the index must be below the list's count.
            var result = int.TryParse(parameter as string, out columnIndex);
            {
                var columns = (value as IColumnFilter).ColumnDefinitionsFilterList;
                if (columns.Count > 0)
                {
                    sortBy = columns[columnIndex].ColumnDefinition.InternalName;
                }
            }

            return sortBy;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
