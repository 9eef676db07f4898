/*
 * Declares one method that returns installed products as an enumerable.
 */
using System.Collections.Generic;

namespace LormeVexServer.Install.MetaData
{
    public interface IProductFinder
    {
        IEnumerable<InstalledProduct> GetProducts();
    }
}
