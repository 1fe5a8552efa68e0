/*
 * Decides whether a proposed billable amount would push a case past its estimated-cost (NTE)
 * ceiling and, if it would, asks the user through a continue/cancel prompt whether to go ahead.
 * ValidateNteAsync is the entry point: it gets an error string from GetNteValidationErrorAsync and
 * shows a prompt only when that string is non-empty. The error check loads the case, collects the
 * update ids of the case and its work tickets, and sums trip cost, labor, materials and
 * miscellaneous charges from those updates. It then adds the new amount and compares the total
 * with the estimate. Each charge is rounded to cents by RoundCostAmount before it is summed.
 */
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.ViewModels;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using WTUpdate = LordaLin.Imms.Data.Entities.WTUpdate;

namespace LordaLin.Imms.Utilities;

public static class NteValidator
{
    /// <summary>
    ///     Validates NTE and, if invalid, presents message through the provided IMessagePresenter.
    ///     Returns true if the caller should continue (valid NTE or user confirmed), false if cancelled.
    /// </summary>
    public static async Task<bool> ValidateNteAsync(DbContext dc, IHasUserSession hasUserSession, IMessagePresenter messagePresenter, decimal? amount, bool isMaterial, long? caseId, NteValidationExclusion? exclusion = null, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));
        if (hasUserSession == null) throw new ArgumentNullException(nameof(hasUserSession));
        if (messagePresenter == null) throw new ArgumentNullException(nameof(messagePresenter));

        var error = await GetNteValidationErrorAsync(dc, hasUserSession, amount, isMaterial, caseId, exclusion, ct);
        // A null or empty error means the ceiling does not apply or is not exceeded, so the caller
        // continues without a prompt.
        if (string.IsNullOrEmpty(error)) return true;
        return await ShowNteValidationErrorAsync(messagePresenter, error!, ct);
    }

    /// <summary>
    ///     Returns a user-facing NTE validation error when the case is invalid for the proposed amount,
    ///     or null when the NTE check passes or cannot be completed. Pass an exclusion to ignore one child
    ///     entity when that entity is already included in the proposed amount or is about to be removed.
    /// </summary>
    private static async Task<string?> GetNteValidationErrorAsync(DbContext dc, IHasUserSession hasUserSession, decimal? amount, bool isMaterial, long? caseId, NteValidationExclusion? exclusion = null, CancellationToken ct = default)
    {
        if (dc == null) throw new ArgumentNullException(nameof(dc));

        // With no amount or no case there is nothing to check, so the check passes.
        if (amount == null || caseId == null) return null;

        // A missing user or a missing case throws rather than passing silently.
        var user = await UserQueries.GetUserAsync(dc, hasUserSession, ct) ?? throw new InvalidOperationException("user");

        var @case = await dc.Set<SR>()
            .Include(it => it.Contract)
                .ThenInclude(it => it!.ContractServiceTerms)
                .ThenInclude(it => it!.InitialTripCost)
            .Include(it => it.Priority)
                .ThenInclude(it => it!.PriorityServiceTerms)
                .ThenInclude(it => it!.InitialTripCost)
            .Include(it => it.EstimatedCost)
            .Include(it => it.AllUpdates)
            .Include(it => it.WorkTickets)
            .AsNoTracking()
            .FirstOrDefaultAsync(it => it.Id == caseId, ct) ?? throw new InvalidOperationException("case");

        // Users who may not read the case's service terms are never told about the ceiling.
        if (!user.CanReadServiceTerms(@case)) return null;

        // A null or zero estimate means no ceiling is set, so any amount passes.
        if (@case.EstimatedCost == null || @case.EstimatedCost.Amount == null || @case.EstimatedCost.Amount == 0) return null;

        // The hash set holds the case's own update ids plus the ids of updates on its work
        // tickets, so every later sum can filter by one id set.
        var updateIds = @case.AllUpdates.GetIds().ToHashSet();
        updateIds.UnionWith(await dc.Set<WTUpdate>()
            .Where(it => @case.WorkTickets.GetIds().Contains(it.Wt!.Id))
            .Select(it => it.Id)
            .ToListAsync(ct));

        var materialMarkup = GetMaterialMarkup(@case);
        var initialTripCost = GetInitialTripCost(@case);
        var billableLaborAmount = await GetBillableLaborAmountAsync(dc, updateIds, exclusion?.BillableLaborId, ct);
        var materialUsageCost = await GetMaterialUsageAmountAsync(dc, updateIds, materialMarkup, exclusion?.MaterialUsageId, ct);
        var miscellaneousUsageAmount = await GetMiscellaneousUsageAmountAsync(dc, updateIds, exclusion?.MiscellaneousUsageId, ct);
        // Example: trip 50 + labor 100 + materials 30 + misc 20, plus a new material amount of 10
        // with markup 1.2 (counted as 12), gives 212. Against an estimate of 200 this returns an
        // error.
        var totalAmount = initialTripCost + billableLaborAmount + materialUsageCost + miscellaneousUsageAmount + (amount.Value * (isMaterial ? materialMarkup : 1m));

        // The test is strictly greater, so a total equal to the estimate passes.
        return totalAmount > @case.EstimatedCost.Amount
            ? $"{AppResources.TheBillableRecordEnteredWillResultInExceedingTheNTEAmountOf} {@case.EstimatedCost.ToString(true)}."
            : null;
    }

    private static async Task<bool> ShowNteValidationErrorAsync(IMessagePresenter messagePresenter, string error, CancellationToken ct)
    {
        if (messagePresenter == null) throw new ArgumentNullException(nameof(messagePresenter));

        var mvm = await messagePresenter.PresentContinueCancel($"{AppResources.EstimatedCostExceeded}. {error} {AppResources.WouldYouLikeToContinue}", true, null, ct);
        // A null prompt result counts as cancel, as does a false answer.
        return mvm != null && await mvm.Result;
    }

    private static decimal GetMaterialMarkup(SR @case)
    {
        // Priority terms take precedence over contract terms. A null, zero or negative multiplier
        // falls through, and the final default of 1 leaves prices unmarked.
        if (@case.Priority?.PriorityServiceTerms?.PriceMultiplier is > 0)
            return @case.Priority.PriorityServiceTerms.PriceMultiplier!.Value;
        if (@case.Contract?.ContractServiceTerms?.PriceMultiplier is > 0)
            return @case.Contract.ContractServiceTerms.PriceMultiplier!.Value;
        return 1m;
    }

    private static decimal GetInitialTripCost(SR @case)
    {
        // Uses the same precedence as the markup, but defaults to no trip cost.
        if (@case.Priority?.PriorityServiceTerms?.InitialTripCost?.Amount is > 0)
            return @case.Priority.PriorityServiceTerms.InitialTripCost.Amount!.Value;
        if (@case.Contract?.ContractServiceTerms?.InitialTripCost?.Amount is > 0)
            return @case.Contract.ContractServiceTerms.InitialTripCost.Amount!.Value;
        return 0m;
    }

    private static async Task<decimal> GetBillableLaborAmountAsync(DbContext dc, ICollection<long> updateIds, long? excludeItemId, CancellationToken ct)
    {
        var items = await dc.Set<BillableLabor>()
            .Include(it => it.HourlyRate)
            .AsNoTracking()
            .Where(it => it.Update != null && updateIds.Contains(it.Update.Id) && !it.Disabled && it.Id != excludeItemId)
            .ToListAsync(ct);

        // Duration is treated as minutes and each row is rounded on its own. Example: rate 45 for
        // 50 minutes gives 37.5, which becomes 37.50. Rows without a rate add nothing, and a
        // missing duration counts as zero.
        return items
            .Where(it => it.HourlyRate?.Amount != null)
            .Sum(it => RoundCostAmount((it.HourlyRate!.Amount!.Value * (it.Duration ?? 0)) / 60m));
    }

    private static async Task<decimal> GetMaterialUsageAmountAsync(DbContext dc, ICollection<long> updateIds, decimal materialMarkup, long? excludeItemId, CancellationToken ct)
    {
        var items = await dc.Set<MaterialUsage>()
            .Include(it => it.Cost)
            .Include(it => it.Model)
            .ThenInclude(it => it!.AvgPrice)
            .AsNoTracking()
            .Where(it => it.Update != null && updateIds.Contains(it.Update.Id) && !it.Disabled && it.Id != excludeItemId)
            .ToListAsync(ct);

        var materialAmount = 0m;

        foreach (var item in items)
        {
            if (item.Model != null)
            {
                // Example: average price 12 with markup 1.5 gives 18 per SKU. A PerSKUAmount of 4
                // makes that 4.50 per item, and a ResourceAmount of 3 gives 13.50.
                var markedUpPerSkuAmount = (item.Model.AvgPrice?.Amount ?? 0m) * materialMarkup;
                var markedUpPerItemAmount = RoundCostAmount(markedUpPerSkuAmount / (item.Model.PerSKUAmount ?? 1m));
                materialAmount += RoundCostAmount((item.ResourceAmount ?? 0m) * markedUpPerItemAmount);
            }
            else
            {
                // Items without a model use their stored cost, rounded before and after the markup
                // is applied.
                materialAmount += RoundCostAmount(RoundCostAmount(item.Cost?.Amount ?? 0m) * materialMarkup);
            }
        }

        return materialAmount;
    }

    private static async Task<decimal> GetMiscellaneousUsageAmountAsync(DbContext dc, ICollection<long> updateIds, long? excludeItemId, CancellationToken ct)
    {
        var items = await dc.Set<MiscellaneousUsage>()
            .Include(it => it.Cost)
            .AsNoTracking()
            .Where(it => it.Update != null && updateIds.Contains(it.Update.Id) && !it.Disabled && it.Id != excludeItemId)
            .ToListAsync(ct);

        // Rows with no cost amount are skipped rather than counted as zero.
        return items
            .Where(it => it.Cost?.Amount != null)
            .Sum(it => RoundCostAmount(it.Cost!.Amount!.Value));
    }

    /// <summary>
    /// Rounds to cents with halves going away from zero, so 2.345 becomes 2.35 and -2.345 becomes
    /// -2.35.
    /// </summary>
    private static decimal RoundCostAmount(decimal amount) => Math.Round(amount, 2, MidpointRounding.AwayFromZero);
}
