namespace LormeVexServer.Common.Gadgets.Models.AbuseReport {
    /// <summary>
    /// Action specified by the user
    /// </summary>
    public enum AbuseHandlingAction {
        /// <summary>
        /// The user can remove the content
        /// </summary>
        HandleAndRemove = 2,

        /// <summary>
        /// The user can choose to ignore the report
        /// </summary>
        Ignore = 3,
    }
}
