namespace LormeVexServer.Common.Gadgets.Models
{
    /// <summary>
    /// A gadget setting that is not valid, and why.
    /// </summary>
    public class ValidationError
    {
        /// <summary>
        /// Gets or sets the name of the setting
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets or sets the message to show
        /// </summary>
        public string Message { get; set; }
    }
}
