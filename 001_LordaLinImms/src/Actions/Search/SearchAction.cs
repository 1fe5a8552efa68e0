/*
 * Base for search actions. It splits the query into fragments and builds two things from them: a
 * full-text expression with one quoted prefix term per fragment, and escaped LIKE patterns for
 * substring search. Subclasses use these to query full-text tables and to run substring matching.
 * It also caps id exclusion lists, wraps matched text in bold tags, and keeps the top-ranked
 * distinct items.
 */
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions.Search;

public abstract class SearchAction
{
    /// <summary>
    /// Caps excluded ids at the SQLite IN chunk size.
    /// </summary>
    private static readonly int MaxExcludedIdCount = AppConstants.SqliteInChunkSize;

    protected readonly string SearchQuery;
    protected readonly string FtsSearchQuery;
    protected readonly IReadOnlyList<string> QueryFragments;
    protected readonly IReadOnlyList<string> SubstringPatterns;

    protected const string LikeEscapeCharacter = "\\";
    protected const int SnippetSize = -1;
    protected const int HighlightSize = 20;
    private const int MinSubstringFragmentLength = 3;

    protected SearchAction(string searchQuery, char[]? delimiters = null)
    {
        SearchQuery = searchQuery ?? throw new ArgumentNullException(nameof(searchQuery));
        // Default delimiters are comma, backslash, newline and space. Empty pieces are dropped and
        // the rest are trimmed.
        delimiters ??= [',', '\\', '\n', ' '];
        QueryFragments = SearchQuery.Split(
            delimiters,
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        // Inner quotes are doubled, then each fragment is quoted and followed by a star. Example:
        // ab "cd becomes "ab"* """cd"*.
        FtsSearchQuery = string.Join(" ", QueryFragments.Select(fragment => $"\"{fragment.Replace("\"", "\"\"")}\"*"));
        // Example: 50% becomes %50\%%.
        SubstringPatterns = QueryFragments
            .Select(fragment => $"%{EscapeLikePattern(fragment)}%")
            .ToArray();
    }

    private static string EscapeLikePattern(string value)
    {
        // The escape character is doubled first, so the escapes added afterwards are not doubled
        // again.
        return value
            .Replace(LikeEscapeCharacter, LikeEscapeCharacter + LikeEscapeCharacter)
            .Replace("%", LikeEscapeCharacter + "%")
            .Replace("_", LikeEscapeCharacter + "_");
    }

    protected string GetSearchQueryForColumns(IEnumerable<string> columns)
    {
        // Example: columns Name and Code give "{Name Code}: " followed by the full-text
        // expression.
        return "{" + string.Join(" ", columns) + "}: " + FtsSearchQuery;
    }

    /// <summary>
    /// Rows of a full-text table matching FtsSearchQuery, or the given column-restricted form of
    /// it; with no fragments none, without running MATCH on an empty expression.
    /// </summary>
    protected IQueryable<TFts> MatchingRows<TFts>(IQueryable<TFts> rows, string? matchQuery = null)
        where TFts : Data.Entities.FTS.FTS_EntityBase
    {
        var query = matchQuery ?? FtsSearchQuery;
        // With no fragments, an always-false filter returns no rows.
        return QueryFragments.Count == 0
            ? rows.Where(fts => false)
            : rows.Where(fts => fts.Match == query);
    }

    protected bool CanSearchSubstrings(int remainingCount)
    {
        // Substring search needs at least one fragment of three or more characters.
        return remainingCount > 0 &&
               QueryFragments.Any(fragment => fragment.Length >= MinSubstringFragmentLength);
    }

    protected static IReadOnlyCollection<long> LimitExcludedIds(ISet<long> excludedIds)
    {
        // Returns the set itself, which assumes it also implements IReadOnlyCollection<long>, as
        // HashSet does.
        if (excludedIds.Count <= MaxExcludedIdCount)
            return (IReadOnlyCollection<long>)excludedIds;

        // Which ids are kept depends on the set's enumeration order.
        return excludedIds.Take(MaxExcludedIdCount).ToList();
    }

    protected static string HighlightSubstring(string value, IReadOnlyList<string>? fragments)
    {
        if (string.IsNullOrEmpty(value) || fragments is null || fragments.Count == 0)
            return value;

        // Sorts ranges by start, longer first, and merges overlapping ones. Ranges that only touch
        // stay separate. Example: "abcdef" with fragments abc and cde gives (0,3) and (2,3), which
        // merge into (0,5).
        var ranges = fragments
            .SelectMany(fragment => FindMatches(value, fragment))
            .OrderBy(range => range.Start)
            .ThenByDescending(range => range.Length)
            .Aggregate(new List<(int Start, int Length)>(), (merged, range) =>
            {
                if (merged.Count == 0 || range.Start >= merged[^1].Start + merged[^1].Length)
                {
                    merged.Add(range);
                    return merged;
                }

                var previous = merged[^1];
                var newEnd = Math.Max(previous.Start + previous.Length, range.Start + range.Length);
                merged[^1] = (previous.Start, newEnd - previous.Start);
                return merged;
            });

        var highlighted = value;
        // Tags are inserted from the last range backwards, so earlier positions stay valid.
        for (var i = ranges.Count - 1; i >= 0; i--)
        {
            var range = ranges[i];
            highlighted = highlighted
                .Insert(range.Start + range.Length, "</b>")
                .Insert(range.Start, "<b>");
        }

        return highlighted;
    }

    private static IEnumerable<(int Start, int Length)> FindMatches(string value, string fragment)
    {
        if (string.IsNullOrEmpty(fragment))
            yield break;

        var start = 0;
        // Matches of one fragment never overlap, because the search resumes after each match.
        // Example: "aaaa" with "aa" gives (0,2) and (2,2).
        while (start <= value.Length - fragment.Length &&
               (start = value.IndexOf(fragment, start, StringComparison.OrdinalIgnoreCase)) >= 0)
        {
            yield return (start, fragment.Length);
            start += fragment.Length;
        }
    }

    internal static IReadOnlyList<TItem> TakeTopDistinctBy<TItem, TKey>(
        IEnumerable<TItem> items,
        Func<TItem, double?> rankSelector,
        Func<TItem, TKey> keySelector,
        int count)
    {
        // Null ranks sort last. DistinctBy keeps the first item of each key, which is its
        // highest-ranked one.
        return items.OrderByDescending(rankSelector).DistinctBy(keySelector).Take(count).ToList();
    }
}
