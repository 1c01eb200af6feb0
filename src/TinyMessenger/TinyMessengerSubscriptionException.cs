using System;

namespace TinyMessenger
{
    /// <summary>
    /// Exception for subscription errors
    /// </summary>
    public class TinyMessengerSubscriptionException : Exception
    {
        /// <summary>
        /// {0} is the message type and {1} the reason, for example "Unable to add subscription for
        /// SomeMessage : reason".
        /// </summary>
        private const string ERROR_TEXT = "Unable to add subscription for {0} : {1}";

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="messageType">Message type that caused the error</param>
        /// <param name="reason">Underlying reason for the error</param>
        public TinyMessengerSubscriptionException(Type messageType, string reason)
            : base(string.Format(ERROR_TEXT, messageType, reason))
        { }

        /// <summary>
        /// Constructs a new instance.
        /// </summary>
        /// <param name="messageType">Message type that caused the error</param>
        /// <param name="reason">Underlying reason for the error</param>
        /// <param name="innerException">Inner exception details for the error</param>
        public TinyMessengerSubscriptionException(Type messageType, string reason, Exception innerException)
            : base(string.Format(ERROR_TEXT, messageType, reason), innerException)
        { }
    }
}
