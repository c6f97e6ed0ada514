/*
 * Lists the three operations, copy, cut and delete, that an item command can carry.
 */
namespace Zendedex.ConnectionManager.Core.Constants
{
    public enum ItemCommandType
    {
        Copy,
        Cut,
        Delete
    }
}
