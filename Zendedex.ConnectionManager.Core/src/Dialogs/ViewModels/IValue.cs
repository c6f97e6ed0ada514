/*
 * A single editable value that reports unsaved changes and can persist them.
 */
namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public interface IValue
    {
        bool HasChanges{ get; }
        void Save();
    }
}
