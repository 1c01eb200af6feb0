using System;

namespace TinyMessenger
{
    /// <summary>
    /// Base message
    /// </summary>
    public abstract class TinyMessageBase : ITinyMessage
    {
        /// <summary>
        /// Sender of the message
        /// </summary>
        public object Sender
        {
            // Returns null once the sender has been garbage collected.
            get
            {
                if (_Sender == null)
                    return null;
                else
                    return _Sender.Target;
            }
        }
        private WeakReference _Sender;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Sender of the message, cannot be null</param>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="sender"/> param is null</exception>
        public TinyMessageBase(object sender)
        {
            if (sender == null)
                throw new ArgumentNullException("sender");

            // The sender is held weakly, so a message that is kept around does not keep its sender
            // alive.
            _Sender = new WeakReference(sender);
        }
    }
}
