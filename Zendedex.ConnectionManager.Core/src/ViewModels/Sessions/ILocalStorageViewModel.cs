namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// A session view model opened from a connection of the local storage; such sessions close when
    /// the local storage is locked, unloaded or deleted.
    /// </summary>
    public interface ILocalStorageViewModel
    {
    }
}
