namespace LormeVexServer.Install.MetaData
{
    /// <summary>
    /// Pairs a product with a module, each with its own version range.
    /// </summary>
    public class ProductModuleCompatibility
    {
        /// <summary>
        /// The name of the LormeVexServer product this module will work with.
        /// </summary>
        public ComponentVersion Product { get; set; }

        /// <summary>
        /// The extension module or framework that is compatible with the specified product.
        /// </summary>
        public ComponentVersion Module { get; set; }

        public override string ToString()
        {
            // Formats as "Module: range/Product: range" using ComponentVersion.ToString.
            return Module + "/" + Product;
        }
    }
}
