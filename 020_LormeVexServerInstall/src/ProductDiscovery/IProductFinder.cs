/*
 * Contract for sources that enumerate installed products and their versions.
 */
using System.Collections.Generic;

namespace LormeVexServer.Install.ProductDiscovery
{
    public interface IProductFinder
    {
        IEnumerable<InstalledProduct> GetProducts();
    }
}
