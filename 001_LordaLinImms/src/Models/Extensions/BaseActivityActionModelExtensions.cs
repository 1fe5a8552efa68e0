using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions;

namespace LordaLin.Imms.Models.Extensions;

public static class BaseActivityActionModelExtensions
{
    public static BillableLaborModel GetPrimaryLabor(this BaseActivityActionModel model)
    {
        // Primary labor belongs to the first assignee; any null along the chain returns null.
        var assignees = model?.Assignees?.Items;
        var items = model?.UserBillableLaborModels?.Items;
        if (assignees == null || assignees.Count == 0 || items == null || items.Count == 0)
        {
            return null;
        }

        var userId = assignees[0]?.Id;
        if (!userId.HasValue)
        {
            return null;
        }

        // The first row for that user wins; later duplicates are ignored.
        foreach (var row in items)
        {
            if (row?.UserId == userId)
            {
                return row.Model;
            }
        }

        return null;
    }

    /// <summary>
    /// First labor model with a rate from the billable rows (e.g. for synthetic ticket labor after the last technician is removed).
    /// </summary>
    public static BillableLaborModel GetUserLaborModelWithRate(this BaseActivityActionModel model)
    {
        var items = model?.UserBillableLaborModels?.Items;
        if (items == null || items.Count == 0)
        {
            return null;
        }

        // Rows are scanned in list order; a row counts only if its rate has a value.
        foreach (var row in items)
        {
            var m = row?.Model;
            if (m != null && m.Rate.HasValue)
            {
                return m;
            }
        }

        return null;
    }

    /// <summary>
    /// Labor model for this user on the action (hours / neti / rate); null if none exists yet.
    /// </summary>
    public static BillableLaborModel GetLaborForUser(this BaseActivityActionModel model, User user)
    {
        if (user == null)
        {
            return null;
        }

        var items = model?.UserBillableLaborModels?.Items;
        if (items == null || items.Count == 0)
        {
            return null;
        }

        var userId = user.Id;
        // Returns the first row whose user id matches; duplicates after it are never seen.
        foreach (var row in items)
        {
            if (row?.UserId == userId)
            {
                return row.Model;
            }
        }

        return null;
    }

    /// <summary>
    /// Per-assignee labor models (in assignee order) for clone flows; no XAML lists.
    /// </summary>
    public static BillableLaborModel[] LaborModelsSnapshot(this BaseActivityActionModel model)
    {
        var items = model?.UserBillableLaborModels?.Items;
        if (items == null || items.Count == 0)
        {
            // An empty array is returned instead of null, so callers can index and loop safely.
            return Array.Empty<BillableLaborModel>();
        }

        var result = new BillableLaborModel[items.Count];
        for (var i = 0; i < items.Count; i++)
        {
            // Slots keep list order and stay null for null rows, so the length always equals the
            // row count.
            result[i] = items[i]?.Model;
        }

        return result;
    }

    /// <summary>
    /// Sets the rate term on every billable labor model from the selected rate. When all rates in
    /// <paramref name="allRates"/> are default (same labor category name and default flag for each entry,
    /// e.g. client rules V1, V2, Vjuneteenth), applies <paramref name="selectedRate"/> to all rows.
    /// If there are a lot of default labor rates, you only need to choose one of the rates from the dropdown, 
    /// and it will be applied to all. Less tendency for error,
    /// and works for both Hours and NonStandardFee states. 
    /// Otherwise matches by labor category and rate term; unmatched keeps current.
    /// </summary>
    public static void ApplyRateTermToAll(this BaseActivityActionModel model, LaborRate selectedRate, ICollection<LaborRate> allRates)
    {
        // A selected rate without a rate term or a missing rate list leaves all rows unchanged.
        if (model is null || selectedRate?.RateTerm == null || allRates is null)
        {
            return;
        }

        var items = model.UserBillableLaborModels?.Items;
        if (items == null || items.Count == 0)
        {
            return;
        }

        // In the all-default case the category is ignored and every row takes the selected rate.
        if (allRates.AreAllDefaultLaborRates())
        {
            foreach (var row in items)
            {
                row?.Model?.UpdateRateTermFrom(selectedRate);
            }

            return;
        }

        var byCategory = new Dictionary<long, LaborRate>();
        // Only rates sharing the selected term and having a category are kept; TryAdd keeps the
        // first per category.
        foreach (var r in allRates)
        {
            var id = r?.LaborCategory?.Id;
            if (id == null || r.RateTerm != selectedRate.RateTerm)
            {
                continue;
            }

            byCategory.TryAdd(id.Value, r);
        }

        // With no rate for this term in any category, nothing is changed.
        if (byCategory.Count == 0)
        {
            return;
        }

        foreach (var row in items)
        {
            var rowModel = row?.Model;
            var id = rowModel?.Category?.Id;
            if (rowModel is null || !id.HasValue)
            {
                continue;
            }

            // Rows whose category has no rate for this term keep their current rate.
            if (!byCategory.TryGetValue(id.Value, out var match))
            {
                continue;
            }

            rowModel.UpdateRateTermFrom(match);
        }
    }
}
