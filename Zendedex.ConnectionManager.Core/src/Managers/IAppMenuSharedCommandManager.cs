/*
 * Collects the commands shared by the application menu: creating folders and secrets, item delete,
 * cut, copy and paste, and the unlock, encrypted mode, application mode and data location actions.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace Zendedex.ConnectionManager.Core.Managers
{
    public interface IAppMenuSharedCommandManager : IMvxNotifyPropertyChanged
    {
        /// <summary>
        /// Commands with a setter can be replaced at run time; the interface extends
        /// IMvxNotifyPropertyChanged, so bindings can follow such a replacement.
        /// </summary>
        IMvxCommand CreateFolderCommand { get; set; }
        IMvxCommand CreateSecretCommand { get; set; }
        /// <summary>
        /// The plain RDP and SSH create commands are get-only, unlike the repository-tree variants
        /// below.
        /// </summary>
        IMvxCommand CreateRdpSecretCommand { get; }
        IMvxCommand CreateSshSecretCommand { get; }
        IMvxCommand CreateRdpSecretInRepositoryTreeCommand { get; set; }
        IMvxCommand CreateSshSecretInRepositoryTreeCommand { get; set; }

        IMvxCommand DeleteSelectedItemCommand { get; set; }
        IMvxCommand CutCommand { get; set; }
        IMvxCommand CopyCommand { get; set; }
        IMvxCommand PasteCommand { get; set; }

        IMvxCommand UnlockApplicationCommand { get; }
        IMvxCommand EnableEncryptedModeCommand { get; }
        IMvxCommand DisableEncryptedModeCommand { get; }
        IMvxCommand SelectApplicationModeCommand { get; }
        IMvxCommand SelectUserDataLocationCommand { get; }
    }
}
