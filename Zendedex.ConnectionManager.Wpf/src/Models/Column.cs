/*
 * Holds the settings of one table column, copied from a column definition. The two constructors
 * copy the same fields, except for how the minimum width and the display index are set.
 */
using Zendedex.ConnectionManager.Common.Constants;
using Zendedex.ConnectionManager.Common.Models;

namespace Zendedex.ConnectionManager.Wpf.Models
{
    public class Column
    {
        /// <summary>
        /// A call with only a definition binds here and not to the overload below, because C#
        /// prefers the overload with no omitted optional parameter. DisplayIndex is left at 0, and
        /// the minimum width is read from the definition's DefaultColumnWidth.
        /// </summary>
        public Column(ColumnDefinition columnDefinition)
        {
            UnequalName = columnDefinition.UnequalName;
            DisplayName = columnDefinition.DisplayName;
            InternalName = columnDefinition.InternalName;
            DisplayType = columnDefinition.DisplayType;
            MinColumnWidth = columnDefinition.DefaultColumnWidth;
            DefaultColumnWidth = columnDefinition.DefaultColumnWidth;
            CanBeHidden = columnDefinition.CanBeHidden;
            CanBeSorted = columnDefinition.CanBeSorted;
        }

        /// <summary>
        /// This overload is used when an index is passed. DisplayIndex takes the index, and the
        /// minimum width comes from the definition's own MinColumnWidth.
        /// </summary>
        public Column(ColumnDefinition columnDefinition, int index = -1)
        {
            UnequalName = columnDefinition.UnequalName;
            DisplayName = columnDefinition.DisplayName;
            InternalName = columnDefinition.InternalName;
            DisplayType = columnDefinition.DisplayType;
            MinColumnWidth = columnDefinition.MinColumnWidth;
            DefaultColumnWidth = columnDefinition.DefaultColumnWidth;
            CanBeHidden = columnDefinition.CanBeHidden;
            CanBeSorted = columnDefinition.CanBeSorted;
            DisplayIndex = index;
        }

        public string UnequalName { get; set; }
        public string DisplayName { get; set; }
        public string InternalName { get; set; }
        public ColumnDisplayType DisplayType { get; set; }
        public int MinColumnWidth { get; set; }
        public int DefaultColumnWidth { get; set; }
        public bool CanBeHidden { get; set; }
        public bool CanBeSorted { get; set; } 
        public int DisplayIndex { get; set; }
    }
}
