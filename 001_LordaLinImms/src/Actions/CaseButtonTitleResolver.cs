/*
 * Works out the caption for a create-case button. The caption names a case category only when
 * exactly one manual category is available for a single contract; otherwise it is the generic
 * short add-case text. The set overload reduces the input to one contract, the single-contract
 * overload passes no device types, and the last overload runs the category query.
 */
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;

namespace LordaLin.Imms.Actions;

internal static class CaseButtonTitleResolver
{
    public static Task<string> GetCreateCaseButtonTitleAsync(
        DataContext dc,
        User user,
        HashSet<long> contractIds,
        CancellationToken ct
    )
    {
        // With zero or several contracts there is no single category list to check, so the generic
        // caption is returned without querying.
        if (contractIds.Count == 1)
        {
            return GetCreateCaseButtonTitleAsync(dc, user, contractIds.First(), ct);
        }

        return Task.FromResult(AppResources.AddCaseShort);
    }

    public static Task<string> GetCreateCaseButtonTitleAsync(
        DataContext dc,
        User user,
        long contractId,
        CancellationToken ct
    ) => GetCreateCaseButtonTitleAsync(dc, user, contractId, Array.Empty<long?>(), ct);

    public static async Task<string> GetCreateCaseButtonTitleAsync(
        DataContext dc,
        User user,
        long contractId,
        IEnumerable<long?> deviceTypeIds,
        CancellationToken ct
    )
    {
        // Ids of zero or less skip the query entirely.
        if (contractId <= 0)
        {
            return AppResources.AddCaseShort;
        }

        var categories = await CaseCategoryAvailabilityQuery.GetAvailableManualCaseCategoriesAsync(
            dc,
            user,
            contractId,
            deviceTypeIds,
            ct
        );

        if (categories.Count != 1)
        {
            return AppResources.AddCaseShort;
        }

        var categoryName = categories.First().Name;

        // A blank category name would give an empty caption, so it falls back to the generic text.
        return string.IsNullOrWhiteSpace(categoryName)
            ? AppResources.AddCaseShort
            : string.Format(AppResources.AddCategoryShortFormat, categoryName);
    }
}
