/*
 * Lets callers test whether a search row matches a query exactly, ignoring case under the
 * invariant culture, against either its identifying strings or its secondary fields.
 */
using LordaLin.Imms.Models.Search;

namespace LordaLin.Imms.Models.Extensions;

public static class BaseSearchListModelExtensions
{
    public static bool IsExactMatch(this BaseSearchListModel model, string query)
    {
        if (model == null) throw new ArgumentNullException(nameof(model));
        // Null or empty entries are skipped, so a null or empty query never matches.
        return model.MatchingIds.Any(it => !String.IsNullOrEmpty(it) && it.Equals(query, StringComparison.InvariantCultureIgnoreCase));
    }

    public static bool HasExactMatchingFields(this BaseSearchListModel model, string query)
    {
        if (model == null) throw new ArgumentNullException(nameof(model));
        return model.MatchingFields.Any(it => !String.IsNullOrEmpty(it) && it.Equals(query, StringComparison.InvariantCultureIgnoreCase));
    }
}
