namespace TinyMessenger
{
    /// <summary>
    /// Default <see cref="ITinyMessageProxy"/> implementation that just delivers the message to the subscribers directly.
    /// </summary>
    public sealed class DefaultTinyMessageProxy : ITinyMessageProxy
    {
        /// <summary>
        /// Creates the single instance once, before Instance is first read.
        /// </summary>
        static DefaultTinyMessageProxy()
        {
            _Instance = new DefaultTinyMessageProxy();
        }

        private static readonly DefaultTinyMessageProxy _Instance;

        /// <summary>
        /// Singleton instance of proxy
        /// </summary>
        public static DefaultTinyMessageProxy Instance { get { return _Instance; } }

        /// <summary>
        /// A private constructor, so Instance is the only object of this type.
        /// </summary>
        private DefaultTinyMessageProxy()
        {
        }

        /// <summary>
        /// Delivers a message to subscribers
        /// </summary>
        /// <param name="message">Message that has been published</param>
        /// <param name="subscription">Subscriber to the message</param>
        public void Deliver(ITinyMessage message, ITinyMessageSubscription subscription)
        {
            // Adds no filtering or queuing of its own. The subscription decides how the message is
            // handled.
            subscription.Deliver(message);
        }
    }
}
