/*
 * A tab's state and commands. The state covers its tag, text, group, color, optional image and
 * window id. The commands close the tab, reconnect, and enter, exit or toggle full-screen mode and
 * set the wait state.
 */
using MvvmCross.Commands;
using System.ComponentModel;
using Zendedex.ConnectionManager.Common.Models.Groups;
using Zendedex.ConnectionManager.Core.Constants;

namespace Zendedex.ConnectionManager.Core.ViewModels
{
    public interface ITabViewModel : INotifyPropertyChanged
    {
        string Tag { get; }

        string Text { get; }

        SecretGroup Group { get; }

        /// <summary>
        /// Selected and WindowId have setters, so the view side can change them; changes are
        /// announced through INotifyPropertyChanged.
        /// </summary>
        bool Selected { get; set; }

        TabModelColor Color { get; }

        TabModelImage? Image { get; }

        string WindowId { get; set; }

        IMvxCommand CloseCommand { get; }

        IMvxCommand ReconnectCommand { get; }

        /// <summary>
        /// Unlike the other full-screen commands, the toggle command takes an int argument.
        /// </summary>
        IMvxCommand<int> ToggleFullScreenCommand { get; }

        IMvxCommand EnterFullScreenModeCommand { get; }

        IMvxCommand ExitFullScreenModeCommand { get; }

        IMvxCommand FullScreenModeExitedCommand { get; }

        IMvxCommand SetWaitStateCommand { get; }

        bool IsInFullScreen { get; }

        bool IsInWaitState { get; }

        void Close();

    }
}
