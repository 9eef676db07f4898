namespace LormeVexServer.Install.UI
{
    /// <summary>
    /// Summary description for ISupportTaskProgressHelper
    /// </summary>
    public interface ISupportTaskProgressPercentHelper
    {
        /// <summary>
        /// Set by the host so the implementer can report each finished item.
        /// </summary>
        ITaskProgressPercentHelper TaskProgressHelper { get; set; }
        int ItemCount { get; }
    }
}
