/*
 * Helpers for search results: one filters text snippets to those containing the query, and the
 * other picks the single result whose identifying snippet equals the query.
 */
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Actions.Search.Extensions;

public static class SearchExtensions
{
    public static ICollection<string> FilterValid(this IEnumerable<string?> snippets, string searchQuery)
    {
        // Drops null or blank snippets, keeps those containing the query in any case, and sorts
        // them with the default string comparer.
        return snippets
            .Where(it => string.IsNullOrWhiteSpace(it) is false &&
                         it.Contains(searchQuery, StringComparison.InvariantCultureIgnoreCase))
            .OrderBy(it => it)
            .ToArray()!;
    }

    public static T? SingleFullyMatching<T>(this IEnumerable<T> searchModels, string searchQuery)
        where T : BaseSearchListModel
    {
        if (string.IsNullOrWhiteSpace(searchQuery))
            return null;

        // Taking two rows is enough to tell one explicit match from several. With two or more, the
        // result is null even if one of them equals the query.
        var explicitMatches = searchModels
            .Where(it => it.IsIdentitySubstringMatch is false)
            .Take(2)
            .ToList();

        // Returns the match only if one of its id snippets equals the query, ignoring case.
        return explicitMatches.Count == 1 &&
               explicitMatches[0].IdSnippets.Any(it => string.IsNullOrEmpty(it) is false &&
                                                       it.Equals(searchQuery,
                                                           StringComparison.InvariantCultureIgnoreCase))
            ? explicitMatches[0]
            : null;
    }
}
