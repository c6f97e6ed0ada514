// Stand-in for MvvmCross 6.4 Messenger plugin (not served by any registry): the messenger that delivers messages.
using System;
using System.Collections.Generic;
using System.Linq;
using MvvmCross.Base;

namespace MvvmCross.Plugin.Messenger
{
    public class MvxMessengerHub : IMvxMessenger
    {
        private readonly Dictionary<Type, Dictionary<Guid, Subscription>> _subscriptions =
            new Dictionary<Type, Dictionary<Guid, Subscription>>();

        public MvxSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            return SubscribeInternal(deliveryAction, reference, tag, false);
        }

        public MvxSubscriptionToken SubscribeOnMainThread<TMessage>(Action<TMessage> deliveryAction, MvxReference reference = MvxReference.Weak, string tag = null)
            where TMessage : MvxMessage
        {
            return SubscribeInternal(deliveryAction, reference, tag, true);
        }

        public void Unsubscribe<TMessage>(MvxSubscriptionToken mvxSubscriptionId)
            where TMessage : MvxMessage
        {
            Unsubscribe(typeof(TMessage), mvxSubscriptionId.Id);
        }

        public bool HasSubscriptionsFor<TMessage>()
            where TMessage : MvxMessage
        {
            lock (this)
            {
                return _subscriptions.TryGetValue(typeof(TMessage), out var messageSubscriptions)
                       && messageSubscriptions.Values.Any(s => s.IsAlive);
            }
        }

        /// <summary>
        /// Subscribers are looked up only by the static type argument, so a message published as
        /// plain MvxMessage reaches only MvxMessage subscribers here, unlike MvvmCross, which then
        /// publishes by the message's runtime type instead.
        /// </summary>
        public void Publish<TMessage>(TMessage message)
            where TMessage : MvxMessage
        {
            if (message == null)
                throw new ArgumentNullException(nameof(message));

            List<Subscription> toNotify;
            lock (this)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var messageSubscriptions))
                    return;

                foreach (var dead in messageSubscriptions.Where(s => !s.Value.IsAlive).Select(s => s.Key).ToList())
                    messageSubscriptions.Remove(dead);
                toNotify = messageSubscriptions.Values.ToList();
            }

            foreach (var subscription in toNotify)
                subscription.Invoke(message);
        }

        /// <summary>
        /// Adding or removing subscriptions publishes no subscriber-change message in this stub,
        /// unlike MvvmCross, which publishes one when the subscriber count for a message type
        /// changes.
        /// </summary>
        private MvxSubscriptionToken SubscribeInternal<TMessage>(Action<TMessage> deliveryAction, MvxReference reference, string tag, bool onMainThread)
            where TMessage : MvxMessage
        {
            if (deliveryAction == null)
                throw new ArgumentNullException(nameof(deliveryAction));

            var id = Guid.NewGuid();
            var subscription = new Subscription((message, action) => ((Action<TMessage>)action)((TMessage)message), deliveryAction, reference, tag, onMainThread);
            lock (this)
            {
                if (!_subscriptions.TryGetValue(typeof(TMessage), out var messageSubscriptions))
                {
                    messageSubscriptions = new Dictionary<Guid, Subscription>();
                    _subscriptions[typeof(TMessage)] = messageSubscriptions;
                }

                messageSubscriptions[id] = subscription;
            }

            // The token keeps the delivery action alive: a weak subscription ends when its token (and so
            // usually its subscriber) is collected.
            return new MvxSubscriptionToken(id, () => Unsubscribe(typeof(TMessage), id), deliveryAction);
        }

        private void Unsubscribe(Type messageType, Guid id)
        {
            lock (this)
            {
                if (_subscriptions.TryGetValue(messageType, out var messageSubscriptions))
                {
                    messageSubscriptions.Remove(id);
                    if (messageSubscriptions.Count == 0)
                        _subscriptions.Remove(messageType);
                }
            }
        }

        private sealed class Subscription
        {
            private readonly Action<object, Delegate> _invoker;
            private readonly Delegate _strongAction;
            private readonly WeakReference _weakAction;
            private readonly bool _onMainThread;

            public Subscription(Action<object, Delegate> invoker, Delegate deliveryAction, MvxReference reference, string tag, bool onMainThread)
            {
                _invoker = invoker;
                Tag = tag;
                _onMainThread = onMainThread;
                if (reference == MvxReference.Strong)
                    _strongAction = deliveryAction;
                else
                    _weakAction = new WeakReference(deliveryAction);
            }

            public string Tag { get; }

            public bool IsAlive => _strongAction != null || _weakAction.IsAlive;

            public void Invoke(object message)
            {
                var action = _strongAction ?? _weakAction.Target as Delegate;
                if (action == null)
                    return;

                if (_onMainThread)
                    MvxMainThreadDispatcher.Run(() => _invoker(message, action));
                else
                    _invoker(message, action);
            }
        }
    }
}
