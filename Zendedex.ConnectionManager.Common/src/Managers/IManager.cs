namespace Zendedex.ConnectionManager.Common.Managers
{
    /// <summary>
    /// Marker base of the application's managers.
    /// </summary>
    public interface IManager
    {
    }
}
