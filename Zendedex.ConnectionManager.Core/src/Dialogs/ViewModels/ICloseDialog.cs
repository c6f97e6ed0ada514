/*
 * Gives a dialog view model a command that closes the dialog.
 */
using MvvmCross.Commands;

namespace Zendedex.ConnectionManager.Core.Dialogs.ViewModels
{
    public interface ICloseDialog
    {
        IMvxCommand CloseDialogCommand { get; }
    }
}
