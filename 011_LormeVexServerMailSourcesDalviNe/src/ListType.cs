namespace LormeVexServer.Mail.Sources.DalviNex
{
    /// <summary>
    /// Types of list that can be used.
    /// </summary>
    internal enum ListType
    {
        /// <summary>
        /// List will be generated when it is used.
        /// </summary>
        Dynamic,
        /// <summary>
        /// List is static and the same every time.
        /// </summary>
        Static
    }
}
