namespace LormeVexServer.Common.Gadgets.Models.Shared
{
    /// <summary>
    /// An action the user can take on the selected items, shown as a button or a link.
    /// </summary>
    /// <typeparam name="T">The type of the actions, such as <see cref="Approval.ApprovalAction"/></typeparam>
    public class ActionButton<T>
    {
        /// <summary>
        /// Gets or sets the text shown on the button
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the tooltip of the button
        /// </summary>
        public string Tooltip { get; set; }

        /// <summary>
        /// Gets or sets the action the button posts
        /// </summary>
        public T Action { get; set; }

        /// <summary>
        /// Gets or sets whether the action can be taken
        /// </summary>
        public bool IsEnabled { get; set; }
    }
}
