/*
 * Provides a thread-safe set of distinct items, built on ConcurrentDictionary keys with an ignored
 * bool value.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace LordaLin.Imms.Utilities
{
    public class ConcurrentSet<T>
    {
        private readonly ConcurrentDictionary<T, bool> dictionary = new ConcurrentDictionary<T, bool>();

        /// <summary>
        /// Returns false when the item is already present, leaving the set unchanged.
        /// </summary>
        public bool Add(T item) => dictionary.TryAdd(item, true);

        public bool Remove(T item) => dictionary.TryRemove(item, out _);

        public bool Contains(T item) => dictionary.ContainsKey(item);

        public int Count => dictionary.Count;

        public void Clear() => dictionary.Clear();

        /// <summary>
        /// Exposes the dictionary's Keys collection.
        /// </summary>
        public IEnumerable<T> AsEnumerable() => dictionary.Keys;
    }
}
