/*
 * Exposes product module compatibility entries through one get-only enumerable property.
 */
using System.Collections.Generic;

namespace LormeVexServer.Install.MetaData
{
    public interface ICompatibilityMatrixData
    {
        IEnumerable<ProductModuleCompatibility> Compatibilities { get; }
    }
}
