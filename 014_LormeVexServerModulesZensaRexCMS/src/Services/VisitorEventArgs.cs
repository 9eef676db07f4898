using LormeVexServer.Modules.ZensaRex.Models;

namespace LormeVexServer.Modules.ZensaRex.CMS.Services
{
    /// <summary>
    /// Event arguments for events involving visitors changing pages.
    /// </summary>
    public class VisitorEventArgs : System.EventArgs
    {
        /// <summary>
        /// Create a new visitor event argument.
        /// </summary>
        /// <param name="currentVisit">The current visit</param>
        public VisitorEventArgs(VisitorMessageData currentVisit)
        {
            // The visit is set only here; the property is read-only to others.
            CurrentVisit = currentVisit;
        }

        /// <summary>
        /// The current visit
        /// </summary>
        public VisitorMessageData CurrentVisit { get; private set; }
    }
}
