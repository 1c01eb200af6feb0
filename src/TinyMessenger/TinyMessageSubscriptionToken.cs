using System;
using System.Reflection;

namespace TinyMessenger
{
    /// <summary>
    /// Subscription token.
    /// </summary>
    public sealed class TinyMessageSubscriptionToken : IDisposable
    {
        /// <summary>
        /// The hub is held weakly, so an undisposed token does not keep the hub alive.
        /// </summary>
        private WeakReference _Hub;
        private Type _MessageType;

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="hub">Hub being subscribed to, cannot be null</param>
        /// <param name="messageType">Message type that is being subscribed to, cannot be null</param>
        /// <exception cref="ArgumentNullException">Occurs when <paramref name="hub"/> is null</exception>
        /// <exception cref="ArgumentOutOfRangeException">Occurs when <paramref name="messageType"/> is not derived from <see cref="ITinyMessage"/></exception>
        public TinyMessageSubscriptionToken(ITinyMessengerHub hub, Type messageType)
        {
            if (hub == null)
                throw new ArgumentNullException("hub");
            // A null message type also fails this test and throws ArgumentOutOfRangeException. The
            // type is later used to close the generic Unsubscribe method.
            if (!typeof(ITinyMessage).IsAssignableFrom(messageType))
                throw new ArgumentOutOfRangeException("messageType");

            _Hub = new WeakReference(hub);
            _MessageType = messageType;
        }

        /// <summary>
        /// Unsubscribes from messages
        /// </summary>
        public void Dispose()
        {
            // Unsubscribe from the hub, but only if the hub is actually alive
            if (_Hub.IsAlive)
            {
                var hub = _Hub.Target as ITinyMessengerHub;
                // If the hub has already been collected, disposing only suppresses finalization.
                if (hub != null)
                {
                    // Get the generic Unsubscribe method for the message type and call it on the hub
                    var unsubscribeMethod = typeof(ITinyMessengerHub)
                        .GetMethod("Unsubscribe", new Type[] { typeof(TinyMessageSubscriptionToken) });
                    // Unsubscribe is generic over the message type, so it is closed over the
                    // stored type through reflection each time a token is disposed.
                    unsubscribeMethod = unsubscribeMethod.MakeGenericMethod(_MessageType);

                    unsubscribeMethod.Invoke(hub, new object[] { this });
                }
            }

            // Suppress garbage collection
            GC.SuppressFinalize(this);
        }
    }
}
