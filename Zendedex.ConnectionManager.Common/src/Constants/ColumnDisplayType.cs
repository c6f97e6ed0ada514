/*
 * Lists the display kinds a column can take: strings, booleans, dates, text and icons.
 */
namespace Zendedex.ConnectionManager.Common.Constants
{
    public enum ColumnDisplayType
    {
        String,
        Boolean,
        DateTime,
        Text,
        Icon,
    }
}
