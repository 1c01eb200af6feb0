using System;

namespace TinyMessenger
{
    /// <summary>
    /// Generic message that allows the subscriber to read the content, or cancel the processing of the content
    /// </summary>
    /// <typeparam name="TContent">Content type of the message</typeparam>
    public class CancellableGenericTinyMessage<TContent> : TinyMessageBase
    {
        /// <summary>
        /// Action to cancel the processing of the content
        /// </summary>
        public Action Cancel { get; protected set; }
        /// <summary>
        /// Contents of the message
        /// </summary>
        public TContent Content { get; protected set; }

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="sender">Sender of the message, cannot be null</param>
        /// <param name="content">Contents of the message</param>
        /// <param name="cancelAction">Action to cancel the processing of the content</param>
        /// <exception cref="ArgumentNullException">Occurs when the <paramref name="sender"/> is null, or <paramref name="cancelAction"/> is null</exception>
        public CancellableGenericTinyMessage(object sender, TContent content, Action cancelAction)
            : base(sender)
        {
            // Unlike the content, the cancel action is required, so subscribers can call Cancel
            // without checking for null.
            if (cancelAction == null)
                throw new ArgumentNullException("cancelAction");

            // The base constructor checks the sender first, so a null sender throws before the
            // cancel action is checked.
            Content = content;
            Cancel = cancelAction;
        }
    }
}
