/*
 * Sealed request type with no members, so it passes no data.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.Interactions
{
    public sealed class DummyRequest
    {
    }
}
