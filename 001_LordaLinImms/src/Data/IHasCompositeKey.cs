/*
 * For entities keyed by several values: exposes that key and adds its includes to queries.
 */
using System.Linq;

namespace LordaLin.Imms.Data
{
    public interface IHasCompositeKey
    {
        object CompositeKey { get; }

        IQueryable<DataEntity> IncludeCompositeKey(IQueryable<DataEntity> q);
    } // IHasCompositeKey
} // LordaLin.Imms.Data
