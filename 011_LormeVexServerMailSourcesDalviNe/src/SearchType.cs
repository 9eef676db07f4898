namespace LormeVexServer.Mail.Sources.DalviNex
{
    /// <summary>
    /// Specifies what kind of content to be searched on.
    /// </summary>
    internal enum SearchType
    {
        /// <summary>
        /// Search on members.
        /// </summary>
        User,
        /// <summary>
        /// Search on clubs.
        /// </summary>
        Club
    }
}
