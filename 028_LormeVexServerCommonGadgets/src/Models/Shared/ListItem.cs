namespace LormeVexServer.Common.Gadgets.Models.Shared
{
    /// <summary>
    /// An item of a gadget's list, such as a comment, and whether the user has selected it.
    /// </summary>
    /// <typeparam name="T">The type of the item</typeparam>
    public class ListItem<T>
    {
        /// <summary>
        /// Gets or sets the item
        /// </summary>
        public T Item { get; set; }

        /// <summary>
        /// Gets or sets whether the item is selected
        /// </summary>
        public bool Selected { get; set; }
    }
}
