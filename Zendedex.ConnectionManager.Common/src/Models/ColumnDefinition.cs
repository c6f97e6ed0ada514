/*
 * Describes one table column: its names, how its values are shown, its minimum and default widths,
 * and whether it can be hidden or sorted. By default a column shows as String, can be hidden and
 * cannot be sorted.
 */
using Zendedex.ConnectionManager.Common.Constants;

namespace Zendedex.ConnectionManager.Common.Models
{
    public sealed class ColumnDefinition
    {
        public string UnequalName { get; set; }

        public string DisplayName { get; set; }

        public string InternalName { get; set; }

        public ColumnDisplayType DisplayType { get; set; } = ColumnDisplayType.String;

        public int MinColumnWidth { get; set; } = 100;

        public int DefaultColumnWidth { get; set; } = 150;

        public bool CanBeHidden { get; set; } = true;

        public bool CanBeSorted { get; set; }
    }
}
