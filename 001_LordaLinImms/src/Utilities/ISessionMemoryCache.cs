/*
 * Extends IMemoryCache with an Enabled switch and bulk removal, either of all entries or by
 * predicate.
 */
using Microsoft.Extensions.Caching.Memory;

namespace LordaLin.Imms.Utilities
{
    public interface ISessionMemoryCache : IMemoryCache
    {
        bool Enabled { get; set; }

        void RemoveAll();
        void RemoveWhere(Func<object, bool> predicate);
    }
}
