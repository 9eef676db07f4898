/*
 * Combines several product finders into one. It yields products lazily, finder by finder in
 * constructor order, keeps duplicates, and gives an empty sequence when no finders are passed.
 */
using System.Collections.Generic;

namespace LormeVexServer.Install.MetaData
{
    public class ProductFinder : IProductFinder
    {
        private IEnumerable<IProductFinder> _finders;

        public ProductFinder(params IProductFinder[] finders)
        {
            _finders = finders;
        }

        public IEnumerable<InstalledProduct> GetProducts()
        {
            foreach(var finder in _finders)
            {
                foreach(var product in finder.GetProducts())
                {
                    yield return product;
                }
            }
        }
    }
}
