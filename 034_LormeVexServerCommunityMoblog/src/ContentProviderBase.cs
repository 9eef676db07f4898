using LormeVexServer.Common.Exceptions;

namespace LormeVexServer.Community.Moblog
{
    /// <summary>
    /// Abstract class only meant as a common base for server side
    /// content provider implementations. The main purpose is to allow
    /// content providers to find the destination filter and invoke
    /// the message handling (storing) in one step rather than two,
    /// as one otherwise would have to.
    /// </summary>
    public abstract class ContentProviderBase
    {
        /// <summary>
        /// Called when a message should be stored.
        /// </summary>
        /// <param name="message">The message to store.</param>
        public abstract void OnSendMessage(IMessage message);

        /// <summary>
        /// Called when a message should be deleted from store.
        /// </summary>
        /// <param name="message">The message to remove.</param>
        public abstract void OnRemoveMessage(IMessage message);

        /// <summary>
        /// Gathers a passed message and adds it to the framework, given that
        /// a matching destination filter could be found.
        /// </summary>
        /// <param name="message">The message to add.</param>
        /// <param name="filter">The destination filter.</param>
        protected IMessage OnMessageReceived(IMessage message, IMessageDestinationFilter filter)
        {
            // Storage is delegated to MoblogHandler with the filter the caller already chose, so
            // subclasses that pick their own filter skip the matching step done by the public
            // overload.
            return MoblogHandler.AddMessage(message, filter);
        }

        /// <summary>
        /// Tries to find a matching destination filter and gets a result based on it.
        /// </summary>
        /// <param name="message">The message to send/store.</param>
        /// <exception cref="FrameworkException">Thrown if no matching filter were found.</exception>
        public virtual IMessage OnMessageReceived(IMessage message)
        {
            // Matching happens before any storage, so a message with no rule is rejected before
            // anything is written.
            IMessageDestinationFilter filter = MoblogHandler.MatchFilter(message);

            if (filter == null)
            {
                // A null filter is turned into an exception rather than a null result, so callers
                // never receive a message that was silently dropped.
                throw new FrameworkException("No matching filter exists for the incoming message");
            }

            return OnMessageReceived(message, filter);
        }
    }
}
