/*
 * Asks the security service to unlock the selected repository, but only when the selection is a
 * repository view model marked locked.
 */
using Zendedex.ConnectionManager.Core.Dialogs.Interactions;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public sealed partial class RepositoriesViewModel : ViewModelBase<DummyRequest>
    {
        /// <summary>
        /// Returns void, so callers cannot await the unlock.
        /// </summary>
        private async void UnlockSelectedRepository()
        {
            //Unlock the selected repository if it is locked
            if (_selectedItem is RepositoryViewModel repoVm && repoVm.IsLocked)
            {
                // Only the repository id is passed.
                await _applicationSecurityService.UnlockRepository(repoVm.Id);
            }
        }
    }
}
