/*
 * Keeps autocomplete suggestions per id string: reads them with an optional text filter, adds
 * them, adds and saves in one call, saves, and clears.
 */
using System.Collections.Generic;

namespace LordaLin.Imms.Utilities
{
    public interface IAutoCompleteProvider
    {
        IEnumerable<string> GetItems(string id, string filteredText = null);
        void AddItems(string id, IEnumerable<string> suggestions);
        void AddItemsAndSave(string id, IEnumerable<string> suggestions);
        void Save();
        void Clear();
    }
}
