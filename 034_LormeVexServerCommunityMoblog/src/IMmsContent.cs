using LormeVexServer.Common;

namespace LormeVexServer.Community.Moblog
{
    /// <summary>
    /// Defines an MMS content.
    /// </summary>
    public interface IMmsContent
    {
        /// <summary>
        /// Gets the ID.
        /// </summary>
        /// <value>The ID.</value>
        int ID { get; }

        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        string Name { get; }
    }
}
