/*
 * Exposes a read-only Tag string on a session dialog view model.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public interface ISessionDialogViewModel
    {
        string Tag{ get; }
    }
}
