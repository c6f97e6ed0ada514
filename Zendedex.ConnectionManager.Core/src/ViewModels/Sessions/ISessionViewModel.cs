/*
 * The common surface of a session view model: its id, creation time, secret, screenshot, text and
 * group. It has commands for a connection error, success or loss, and methods to close or recreate
 * the session.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using Zendedex.ConnectionManager.Common.Models;
using Zendedex.ConnectionManager.Common.Models.Groups;
using Zendedex.ConnectionManager.Core.ViewModels.Navigation;
using Zendedex.ConnectionManager.SecretServer;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    public interface ISessionViewModel
    {
        string SessionId { get; }
        DateTime CreatedOn { get; }
        Secret Secret { get; }
        object ScreenShot { get; }

        Task CloseSession();

        Task RecreateSession();

        string Text { get; }

        SecretGroup Group { get; set; }


        /// <summary>
        /// The error command takes a string argument, while the success and loss commands take
        /// none.
        /// </summary>
        IMvxCommand<string> ConnectionErrorCommand { get; }

        IMvxCommand ConnectionSuccededCommand { get; }

        IMvxCommand ConnectionLostCommand { get; }

        /// <summary>
        /// RemovedFromView has a setter, so the view side can mark the session as no longer shown.
        /// </summary>
        bool RemovedFromView { get; set; }
    }
}
