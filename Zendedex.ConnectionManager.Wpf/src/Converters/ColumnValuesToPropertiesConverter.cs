using MvvmCross;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using Zendedex.ConnectionManager.Core.Managers;

namespace Zendedex.ConnectionManager.Wpf.Converters
{
    /// <summary>
    /// Turns a row's column values into the properties panel's rows: each value the row holds,
    /// under its column's display name (the key when no column has it), as the grid's cell shows it.
    /// </summary>
    public class ColumnValuesToPropertiesConverter : IValueConverter
    {
        private readonly ColumnDefinitionToCellContentConverter cellContent = new ColumnDefinitionToCellContentConverter();

        public ColumnValuesToPropertiesConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var columnValues = value as Dictionary<string, object>;
            var columns = Mvx.IoCProvider.GetSingleton<ISecretsGridMetadataProvider>().AllColumns;
            return columnValues?.Where(c => c.Value != null)
                .Select(c => new KeyValuePair<string, string>(
                    columns.FirstOrDefault(d => d.UnequalName == c.Key)?.DisplayName ?? c.Key,
                    cellContent.Convert(columnValues, typeof(string), c.Key, culture) as string))
                .ToList();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
