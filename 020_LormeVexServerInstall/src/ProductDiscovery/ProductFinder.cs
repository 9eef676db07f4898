/*
 * Merges several finders into one source, so callers query them all together.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace LormeVexServer.Install.ProductDiscovery
{
    public class ProductFinder : IProductFinder
    {
        IEnumerable<IProductFinder> _finders;

        public ProductFinder(params IProductFinder[] finders)
        {
            _finders = finders;
        }

        public IEnumerable<InstalledProduct> GetProducts()
        {
            // Lazily yields each finder's products in constructor order, keeping duplicates; with
            // no finders nothing is yielded.
            foreach (var finder in _finders)
            {
                foreach (InstalledProduct ip in finder.GetProducts())
                {
                    yield return ip;
                }
            }
        }
    }
}
