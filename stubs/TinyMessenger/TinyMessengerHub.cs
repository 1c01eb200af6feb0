// Stand-in for the parts of the TinyMessenger hub library that this repository does not hold:
// the message, subscription, proxy and hub interfaces and a hub that delivers through the proxy.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TinyMessenger
{
    public interface ITinyMessage
    {
        object Sender { get; }
    }

    public interface ITinyMessageSubscription
    {
        TinyMessageSubscriptionToken SubscriptionToken { get; }

        bool ShouldAttemptDelivery(ITinyMessage message);

        void Deliver(ITinyMessage message);
    }

    public interface ITinyMessageProxy
    {
        void Deliver(ITinyMessage message, ITinyMessageSubscription subscription);
    }

    public interface ITinyMessengerHub
    {
        TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage;

        void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage;

        void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage;
    }

    /// <summary>
    /// Keeps subscriptions by message type and hands each published message to
    /// DefaultTinyMessageProxy for every subscription of that type.
    /// </summary>
    public sealed class TinyMessengerHub : ITinyMessengerHub
    {
        private readonly object subscriptionsPadlock = new object();
        private readonly List<ITinyMessageSubscription> subscriptions = new List<ITinyMessageSubscription>();

        public TinyMessageSubscriptionToken Subscribe<TMessage>(Action<TMessage> deliveryAction) where TMessage : class, ITinyMessage
        {
            var token = new TinyMessageSubscriptionToken(this, typeof(TMessage));
            lock (subscriptionsPadlock)
            {
                subscriptions.Add(new Subscription<TMessage>(token, deliveryAction));
            }
            return token;
        }

        public void Unsubscribe<TMessage>(TinyMessageSubscriptionToken subscriptionToken) where TMessage : class, ITinyMessage
        {
            lock (subscriptionsPadlock)
            {
                subscriptions.RemoveAll(s => s.SubscriptionToken == subscriptionToken);
            }
        }

        /// <summary>
        /// This stub does not refuse a null message, unlike TinyMessenger, which throws
        /// ArgumentNullException.
        /// </summary>
        public void Publish<TMessage>(TMessage message) where TMessage : class, ITinyMessage
        {
            List<ITinyMessageSubscription> targets;
            lock (subscriptionsPadlock)
            {
                targets = subscriptions.Where(s => s.ShouldAttemptDelivery(message)).ToList();
            }
            foreach (var subscription in targets)
            {
                // This stub does not catch exceptions here, so one throwing subscriber ends
                // Publish early; TinyMessenger ignores each delivery's exception and goes on to
                // the rest.
                DefaultTinyMessageProxy.Instance.Deliver(message, subscription);
            }
        }

        private sealed class Subscription<TMessage> : ITinyMessageSubscription where TMessage : class, ITinyMessage
        {
            private readonly Action<TMessage> deliveryAction;

            public Subscription(TinyMessageSubscriptionToken subscriptionToken, Action<TMessage> deliveryAction)
            {
                SubscriptionToken = subscriptionToken;
                this.deliveryAction = deliveryAction;
            }

            public TinyMessageSubscriptionToken SubscriptionToken { get; private set; }

            public bool ShouldAttemptDelivery(ITinyMessage message)
            {
                return message is TMessage;
            }

            public void Deliver(ITinyMessage message)
            {
                deliveryAction((TMessage)message);
            }
        }
    }
}
