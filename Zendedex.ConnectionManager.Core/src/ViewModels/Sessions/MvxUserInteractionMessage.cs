using MvvmCross.Plugin.Messenger;

namespace Zendedex.ConnectionManager.Core.ViewModels.Sessions
{
    /// <summary>
    /// Published by the session manager when a session dialog takes the user's attention
    /// (LockSessionToUserInterraction), so that nothing else asks the user at the same time.
    /// </summary>
    public sealed class MvxUserInteractionMessage : MvxMessage
    {
        public MvxUserInteractionMessage(object sender, bool isUserInteracting) : base(sender)
        {
            IsUserInteracting = isUserInteracting;
        }

        public bool IsUserInteracting { get; }
    }
}
