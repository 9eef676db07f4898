namespace LormeVexServer.Install.UI
{
    /// <summary>
    /// Summary description for ITaskProgressHelper
    /// </summary>
    public interface ITaskProgressPercentHelper
    {
        /// <summary>
        /// Advances progress by one of the ItemCount items.
        /// </summary>
        void StepPercentComplete();
    }
}
