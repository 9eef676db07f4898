namespace LormeVexServer.Common.Gadgets.Models.Shared
{
    /// <summary>
    /// One entry of a status filter list: a status, its title and the number of items with it.
    /// </summary>
    /// <typeparam name="T">The type of the status, such as <see cref="LormeVexServer.Common.EntityStatus"/></typeparam>
    public class StatusFilterItem<T>
    {
        /// <summary>
        /// Gets or sets the title of the filter
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the number of items with the status
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Gets or sets the status the filter shows
        /// </summary>
        public T Status { get; set; }

        /// <summary>
        /// Gets or sets whether this filter is the one shown
        /// </summary>
        public bool Selected { get; set; }
    }
}
