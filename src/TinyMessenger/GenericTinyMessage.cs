using System;

namespace TinyMessenger
{
    /// <summary>
    /// Generic message that allows the subscriber to read the content
    /// </summary>
    /// <typeparam name="TContent">Content type of the message</typeparam>
    public class GenericTinyMessage<TContent> : TinyMessageBase
    {
        /// <summary>
        /// Contents of the message
        /// </summary>
        public TContent Content { get; protected set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Sender of the message, cannot be null</param>
        /// <param name="content">Contents of the message</param>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="sender"/> is null</exception>
        public GenericTinyMessage(object sender, TContent content)
            : base(sender)
        {
            // Content may be any value, including null. Only the sender is checked, in the base
            // constructor.
            Content = content;
        }
    }
}
