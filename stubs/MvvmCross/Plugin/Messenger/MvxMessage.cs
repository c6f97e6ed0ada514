// Stand-in for MvvmCross 6.4 Messenger plugin (not served by any registry): the base of every message.
namespace MvvmCross.Plugin.Messenger
{
    public abstract class MvxMessage
    {
        protected MvxMessage(object sender)
        {
            Sender = sender;
        }

        public object Sender { get; }
    }
}
