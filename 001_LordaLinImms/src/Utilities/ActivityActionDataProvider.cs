/*
 * Supplies the data an activity editor needs: filtered activity category lists and counts, labor
 * categories and labor rates, with every database query run through the injected data action
 * executor. Labor data depends on whether the current user, loaded through the session, can read
 * the service terms of the model's contract. When the user can, rates come from the priority of
 * the related service request or work ticket, merged with the contract's own rates. When the user
 * cannot, a full labor category list or the default labor rates are returned instead. Only the
 * category count is given a cache spec.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Extensions.Permissions;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Utilities;

public class ActivityActionDataProvider : IActivityActionDataProvider
{
    /// <summary>
    /// Runs each query against a data context. No method here opens a context itself.
    /// </summary>
    private readonly IDataActionExecutor dataActionExecutor;
    /// <summary>
    /// Session source passed to GetUserAsync so permission checks apply to the current user.
    /// </summary>
    private readonly IHasUserSession      hasUserSession;

    public ActivityActionDataProvider(IDataActionExecutor dataActionExecutor,
                                      IHasUserSession hasUserSession)
    {
        this.dataActionExecutor = dataActionExecutor ?? throw new ArgumentNullException(nameof(dataActionExecutor));
        this.hasUserSession     = hasUserSession     ?? throw new ArgumentNullException(nameof(hasUserSession));
    }

    /// <summary>
    /// With showActivityContract true, only categories whose WithoutSRWT is true are counted; with
    /// it false, only those whose WithoutSRWT is false. billableOnly further keeps Billable ones,
    /// and Disabled categories are never counted. The cache key holds the method name and both
    /// flags, so each of the four flag combinations is cached separately.
    /// </summary>
    public Task<int> GetActivityCategoriesCountAsync(bool showActivityContract, bool billableOnly, CancellationToken ct)
    {
        return dataActionExecutor.Run(
            (dc, ct) => dc.Set<ActivityCategory>()
                          .Where(it => (showActivityContract
                                           ? it.WithoutSRWT
                                           : !it.WithoutSRWT) && (!billableOnly || it.Billable) && !it.Disabled)
                          .CountAsync(ct),
            new CacheSpec(CacheKey.For<ActivityActionDataProvider>(nameof(GetActivityCategoriesCountAsync),
                                                                   showActivityContract,
                                                                   billableOnly),
                          null,
                          null),
            ct);
    }

    /// <summary>
    /// Uses the same filter as GetActivityCategoriesCountAsync, so the count and the list agree
    /// only while both predicates stay identical. Results are sorted by Type, then Name.
    /// </summary>
    public Task<List<ActivityCategory>> GetActivityCategoriesAsync(bool showActivityContract,
                                                                   bool billableOnly,
                                                                   CancellationToken ct)
    {
        return dataActionExecutor.Run(
            (dc, ct) => dc.Set<ActivityCategory>()
                          .AsNoTracking()
                          .Where(it => (showActivityContract
                                           ? it.WithoutSRWT
                                           : !it.WithoutSRWT) && (!billableOnly || it.Billable) && !it.Disabled)
                          .OrderBy(it => it.Type)
                          .ThenBy(it => it.Name)
                          .ToListAsync(ct),
            ct);
    }

    /// <summary>
    /// A null model yields an empty list. A model without a contract skips the permission check and
    /// falls through to the unrestricted list.
    /// </summary>
    public async Task<List<LaborCategory>> GetLaborCategoriesAsync(BaseActivityActionModel model,
                                                                   CancellationToken        ct)
    {
        if (model is null)
        {
            return [];
        }

        bool canReadServiceTerms = false;

        if (model.Contract is not null)
        {
            canReadServiceTerms = await GetCanUserReadContractServiceTermsAsync(model.Contract.Id, ct);
        }

        // When user has permission to ServiceTerms, get LaborCategories only from LaborRate(s) included in ServiceTerms
        if (canReadServiceTerms)
        {
            // Priority is null for DeviceTask, PmTask and Unknown related objects, in which case
            // the helper falls back to contract rates only.
            var priority = await GetPriorityFromRelatedObjectAsync(model, model.RelatedObjectType, ct);

            var laborRates = await GetLaborRatesForPriorityAsync(priority, model, ct);

            // Several rates can share one labor category (for example, different rate terms), so
            // Distinct collapses them to one entry per category as LaborCategory equality defines
            // it.
            return laborRates
                   .Select(it => it.LaborCategory)
                   .Distinct()
                   .ToList();
        }

        // When user hasn't permission to ServiceTerms, get all available LaborCategories
        return await dataActionExecutor.Run(
            (dc, ct) => dc.Set<LaborCategory>()
                          .AsNoTracking()
                          .OrderBy(it => it.Name)
                          .ToListAsync(ct),
            ct);
    }

    public async Task<List<LaborRate>> GetLaborRatesAsync(BaseActivityActionModel model, CancellationToken ct)
    {
        // Returns empty when there is no model, or when there is neither a contract nor any
        // billable labor line to match against.
        if (model is null || model is { Contract: null, UserBillableLaborModels.Count: 0 })
        {
            return [];
        }

        // A model with billable labor lines but no contract never gets service-term rates and ends
        // at the default rates below.
        bool canReadServiceTerms = model.Contract is not null;

        if (canReadServiceTerms)
        {
            canReadServiceTerms = await GetCanUserReadContractServiceTermsAsync(model.Contract.Id, ct);
        }

        // When user has permission and is SR or WT and is owner of SR|WT , and priority is in contract,
        // and ( priority has ST or contract has ST with laborCategoryId matched with billable )
        // - return list LaborRates from POS with laborCategoryId matched with billable
        if (canReadServiceTerms)
        {
            var priority = await GetPriorityFromRelatedObjectAsync(model, model.RelatedObjectType, ct);

            var calcBillableLaborModels = model.UserBillableLaborModels.Items.ToArray();

            // Collects the categories chosen on billable labor lines, ignoring lines with no
            // category. If none are chosen, the set is empty and so is the result.
            var laborCategoryIds = calcBillableLaborModels.Where(it => it.Model.Category is not null)
                                                          .Select(it => it.Model.Category.Id)
                                                          .ToHashSet();

            var laborRates = await GetLaborRatesForPriorityAsync(priority, model, ct);

            // Keeps only rates whose category appears on a billable line, possibly several per
            // category when rate terms differ.
            return laborRates.Where(it => laborCategoryIds.Contains(it.LaborCategory.Id))
                             .ToList();
        }

        // When user hasn't permission to read service terms we use labor rates that are supplied for controls with no precious data
        return LaborRate.DefaultLaborRates();
    }

    /// <summary>
    /// Priority rates take precedence over contract rates with the same category and rate term.
    /// Requires model.Contract to be non-null, since its Id is read unconditionally. Example: the
    /// priority has (Tech, Hourly) and the contract has (Tech, Hourly) and (Tech, Overtime); the
    /// result is the priority's (Tech, Hourly) followed by the contract's (Tech, Overtime).
    /// </summary>
    private async Task<List<LaborRate>> GetLaborRatesForPriorityAsync(Priority               priority,
                                                                      BaseActivityActionModel model,
                                                                      CancellationToken       ct)
    {
        // Falls back to contract rates alone when there is no priority, when the priority belongs
        // to a different contract than the model, or when the priority has no labor rates.
        if (priority is null || priority.ContractId != model.Contract.Id
         || priority.PriorityServiceTerms?.LaborRates is null
         || priority.PriorityServiceTerms.LaborRates.Count == 0)
        {
            return await GetContractLaborRatesAsync(model.Contract, ct);
        }

        var priorityLaborRates = priority.PriorityServiceTerms.LaborRates;

        // Copies into a new list so AddRange below does not modify the priority's own collection.
        var laborRates = priorityLaborRates.ToList();

        var contractLaborRates = await GetContractLaborRatesAsync(model.Contract, ct);

        laborRates.AddRange(contractLaborRates
                           .Where(contractLaborRate => !priorityLaborRates.Any(it =>
                                                                                   it.LaborCategory ==
                                                                                   contractLaborRate
                                                                                      .LaborCategory
                                                                                && it.RateTerm ==
                                                                                   contractLaborRate
                                                                                      .RateTerm)));

        return laborRates;
    }

    /// <summary>
    /// Throws on a null contract, unlike the public methods, which return empty results for missing
    /// input.
    /// </summary>
    private Task<List<LaborRate>> GetContractLaborRatesAsync(Contract contract, CancellationToken ct)
    {
        if (contract is null)
        {
            throw new ArgumentNullException(nameof(contract));
        }

        return dataActionExecutor.Run(
            (dc, ct) => dc.Set<Contract>()
                          .AsNoTrackingWithIdentityResolution()
                          .Include(it => it.ContractServiceTerms.LaborRates)
                               .ThenInclude(it => it.LaborCategory)
                          .Where(it => it.Id == contract.Id)
                          .Select(it => it.ContractServiceTerms)
                          .SelectMany(it => it.LaborRates)
                          .ToListAsync(ct),
            ct);
    }

    /// <summary>
    /// Loads the related service request or work ticket by the model's related object id, with its
    /// priority's contract and service-term labor rates, and returns that priority. Related types
    /// without a priority yield null, and any other enum value throws.
    /// </summary>
    private async Task<Priority> GetPriorityFromRelatedObjectAsync(BaseActivityActionModel model,
                                                                   ActivityRelatedObjectType relatedObjectType,
                                                                   CancellationToken ct)
    {
        return relatedObjectType switch
               {
                   ActivityRelatedObjectType.ServiceRequest =>
                       (await dataActionExecutor.Run(
                           (dc, ct) => dc.Set<SR>()
                                         .AsNoTrackingWithIdentityResolution()
                                         .Include(it => it.Priority.Contract)
                                         .Include(it => it.Priority.PriorityServiceTerms.LaborRates)
                                              .ThenInclude(it => it.LaborCategory)
                                         .FirstOrDefaultAsync(it => it.Id == model.GetRelatedObjectId(), ct),
                           ct)).Priority,

                   ActivityRelatedObjectType.WorkTicket =>
                       (await dataActionExecutor.Run(
                           (dc, ct) => dc.Set<WT>()
                                         .AsNoTrackingWithIdentityResolution()
                                         .Include(it => it.Priority.Contract)
                                         .Include(it => it.Priority.PriorityServiceTerms.LaborRates)
                                              .ThenInclude(it => it.LaborCategory)
                                         .FirstOrDefaultAsync(it => it.Id == model.GetRelatedObjectId(), ct),
                           ct)).Priority,

                   ActivityRelatedObjectType.Unknown or ActivityRelatedObjectType.DeviceTask or ActivityRelatedObjectType.PmTask =>
                       null,

                   _ => throw new ArgumentOutOfRangeException(nameof(relatedObjectType), relatedObjectType, null)
               };
    }

    /// <summary>
    /// Throws InvalidOperationException when no user is found for the session, rather than treating
    /// that case as having no permission.
    /// </summary>
    private async Task<bool> GetCanUserReadContractServiceTermsAsync(long contractId, CancellationToken ct)
    {
        var user = await dataActionExecutor.Run((dc, ct) => dc.GetUserAsync(hasUserSession, ct), ct) ??
                   throw new InvalidOperationException("user");

        return user.CanReadServiceTerms(contractId);
    }
}
