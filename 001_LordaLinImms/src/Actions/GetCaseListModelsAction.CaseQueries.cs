/*
 * Builds the EF Core queries behind the case list. Two projections turn non-reference SR rows into
 * CaseListQueryModel: a minimal one for filtering and counting, and a detailed untracked one for
 * rows. GenerateSrFiltersQuery then narrows either projection by the action's filter properties,
 * joining each condition with AND. ResolveSummaryAsync counts the filtered result against the
 * unfiltered case list. The production cell filter applies only after cachedProductionCellSrIds
 * has been set on the instance. The user-specific filters need a non-null current user.
 */
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

public sealed partial class GetCaseListModelsAction : IDataAction<CaseListDataModel>, IPageable
{
    /// <summary>
    /// Read once per type and captured as plain strings by both projections, which compare them
    /// with each state logical's Kind.
    /// </summary>
    private static readonly string CanceledLogical = SRLogicalStateType.SrCanceled.GetEnumMemberAttributeValue();
    private static readonly string ClosedLogical = SRLogicalStateType.SrClosed.GetEnumMemberAttributeValue();
    private static readonly string SuspendedLogical = SRLogicalStateType.SrSuspended.GetEnumMemberAttributeValue();

    /// <summary>
    /// Projects the non-reference cases with only the columns the filters and counts read.
    /// </summary>
    private static IQueryable<CaseListQueryModel> BuildMinimalCaseQuery(DataContext dc)
    {
        // This query has no AsNoTracking, so whether the projected Category entity is tracked
        // follows dc's default tracking behavior. A case with no state gets false for all three
        // state flags.
        return dc.Set<SR>().NonRefOnly().Select(sr => new CaseListQueryModel
        {
            SrId = sr.Id,
            SrCreated = sr.Created,
            SrDueDate = sr.DueDate,
            SrLastModified = sr.LastModified,
            SrName = sr.Name,
            SrNumber = sr.Number,
            ContractId = sr.ContractId,
            CreatedById = sr.CreatedById,
            UpdatedById = sr.UpdatedById,
            StateId = sr.StateId,
            IsCancelled = sr.State != null && sr.State.Logicals!.Any(l => l.Kind == CanceledLogical),
            IsClosed = sr.State != null && sr.State.Logicals!.Any(l => l.Kind == ClosedLogical),
            IsSuspended = sr.State != null && sr.State.Logicals!.Any(l => l.Kind == SuspendedLogical),
            CategoryId = sr.CategoryId,
            CategoryType = sr.Category != null ? sr.Category.Type : null,
            Category = sr.Category,
            PriorityId = sr.PriorityId,
            LocationId = sr.LocationId
        });
    }

    /// <summary>
    /// Projects the non-reference cases with every column a case list row shows, untracked: the lists set their categories' default behaviors.
    /// </summary>
    internal static IQueryable<CaseListQueryModel> BuildDetailedCaseQuery(DataContext dc)
    {
        // Missing navigations map to fallbacks rather than nulls. For example, a case without a
        // drawing pin gets X = Y = 0 with HasDrawingPin false, so callers must test HasDrawingPin,
        // not the coordinates. A case without a priority gets color and number 0.
        return dc.Set<SR>().AsNoTracking().NonRefOnly().Select(sr => new CaseListQueryModel
        {
            SrId = sr.Id,
            SrClosed = sr.Closed,
            SrCreated = sr.Created,
            SrDueDate = sr.DueDate,
            SrLastModified = sr.LastModified,
            SrAllTasksCount = sr.AllTasks,
            SrName = sr.Name,
            SrNumber = sr.Number,
            SrDevices = new List<string>(),
            SrReportedOn = sr.ReportedOn,
            HasDrawingPin = sr.DrawingPinId != null,
            SrDrawingPinX = sr.DrawingPin != null ? sr.DrawingPin.X : 0,
            SrDrawingPinY = sr.DrawingPin != null ? sr.DrawingPin.Y : 0,
            ContractId = sr.ContractId,
            ContractCalendarTimeZoneId = sr.Contract != null && sr.Contract.Calendar != null ? sr.Contract.Calendar.TimeZoneId : null,
            CreatedById = sr.CreatedById,
            UpdatedById = sr.UpdatedById,
            StateId = sr.StateId,
            StateName = sr.State != null ? sr.State.Name : string.Empty,
            StateColor = sr.State != null ? sr.State.Color : 0,
            StateOrder = sr.State != null ? sr.State.Order : null,
            IsCancelled = sr.State != null && sr.State.Logicals!.Any(l => l.Kind == CanceledLogical),
            IsClosed = sr.State != null && sr.State.Logicals!.Any(l => l.Kind == ClosedLogical),
            IsSuspended = sr.State != null && sr.State.Logicals!.Any(l => l.Kind == SuspendedLogical),
            CategoryId = sr.CategoryId,
            CategoryType = sr.Category != null ? sr.Category.Type : null,
            Category = sr.Category,
            PriorityId = sr.PriorityId,
            PriorityColor = sr.Priority != null ? sr.Priority.Color : 0,
            PriorityNum = sr.Priority != null ? sr.Priority.PriorityNum : 0,
            LocationId = sr.LocationId,
            LocationName = sr.Location != null ? sr.Location.Name : string.Empty
        });
    }

    /// <summary>
    /// Applies the screen's filters (contracts, production cells, category, states, priorities,
    /// reporters, assignees, symptoms, dates, search and grouping) as AND conditions.
    /// <paramref name="includeCategory"/> false leaves out the selected category, so the category
    /// list can tell which categories still hold cases.
    /// </summary>
    private IQueryable<T> GenerateSrFiltersQuery<T>(DataContext dc, IQueryable<T> q, bool includeCategory, User? currentUser)
        where T : CaseListQueryModel
    {
        // The contract restriction comes first; every later condition narrows its result further.
        q = AddQueryModelContractIdsFilterIfNeeded(dc, q);

        // Production cells filter only once the cached id list exists; a null list means no
        // production cell restriction.
        if (cachedProductionCellSrIds is not null)
        {
            if (productionCellSrScope is not null)
            {
                // With a scope set, each case is matched by an Any against the set from
                // GetSelectedSrsByTempTable instead of by Contains on the cached list.
                var productionCellSrs = GetSelectedSrsByTempTable(dc, productionCellSrScope);
                q = q.Where(model => productionCellSrs.Any(sr => sr.Id == model.SrId));
            }
            else
            {
                var productionCellSrIds = cachedProductionCellSrIds;
                // Contains over the cached list becomes a membership test of each SrId against
                // those ids.
                q = q.Where(model => productionCellSrIds.Contains(model.SrId));
            }
        }

        // A null, zero or negative CategoryId adds no condition, and includeCategory false skips
        // it as well.
        if (includeCategory && CategoryId is > 0)
            q = q.Where(model => model.CategoryId == CategoryId);

        // Each list filter below works the same way: an empty list adds no condition, and once a
        // list has items, a case whose column is null is dropped.
        if (SrCategoryIds.Count > 0)
            q = q.Where(model => model.CategoryId.HasValue && SrCategoryIds.Contains(model.CategoryId.Value));

        if (LocationIds.Count > 0)
            q = q.Where(model => model.LocationId.HasValue && LocationIds.Contains(model.LocationId.Value));

        if (SrStateIds.Count > 0)
            q = q.Where(model => model.StateId.HasValue && SrStateIds.Contains(model.StateId.Value));

        if (PriorityIds.Count > 0)
            q = q.Where(model => model.PriorityId.HasValue && PriorityIds.Contains(model.PriorityId.Value));

        if (ReportedByIds.Count > 0)
            q = q.Where(model => model.CreatedById.HasValue && ReportedByIds.Contains(model.CreatedById.Value));

        if (AssigneeIds.Count > 0)
        {
            var assignees = dc.Set<SRAssignee>();
            // One matching assignee row is enough, so a case with several assignees is kept if any
            // one of them is in AssigneeIds.
            q = q.Where(model => assignees.Any(assignee => assignee.SrId == model.SrId &&
                                                           assignee.UserId.HasValue &&
                                                           AssigneeIds.Contains(assignee.UserId.Value)));
        }

        if (SymptomIds.Count > 0)
        {
            var symptoms = dc.Set<SRSymptom>();
            // Like the assignee filter, a case is kept when any one of its symptom rows has a
            // selected SymptomId.
            q = q.Where(model => symptoms.Any(symptom => symptom.SrId == model.SrId &&
                                                         symptom.SymptomId.HasValue &&
                                                         SymptomIds.Contains(symptom.SymptomId.Value)));
        }

        // The time is read once so both relative date filters use the same instant. For example,
        // CreatedDays = 7 keeps cases created strictly after now minus seven days.
        var now = DateTime.Now;
        // long.MaxValue selects the custom date, which keeps that whole calendar day.
        if (CreatedDays != 0)
        {
            // With long.MaxValue and no custom date, no created-date condition is added. A custom
            // date at 15:30 keeps cases from that day's midnight up to, but not including, the
            // next midnight.
            if (CreatedDays != long.MaxValue)
                q = q.Where(model => model.SrCreated > now.AddDays(-CreatedDays));
            else if (CreatedDaysCustomDate is { } createdDate)
                q = q.Where(model => model.SrCreated >= createdDate.Date && model.SrCreated < createdDate.Date.AddDays(1));
        }

        if (UpdatedOnDays != 0)
        {
            // The last-modified filter follows the same rules as the created filter: a relative
            // window, a whole custom day, or nothing.
            if (UpdatedOnDays != long.MaxValue)
                q = q.Where(model => model.SrLastModified > now.AddDays(-UpdatedOnDays));
            else if (UpdatedOnDaysCustomDate is { } updatedDate)
                q = q.Where(model => model.SrLastModified >= updatedDate.Date && model.SrLastModified < updatedDate.Date.AddDays(1));
        }

        var (today, tomorrow) = DateHelper.GetLocalTodayRange();
        switch (DueDate)
        {
            case DueDate.Today:
                // Due today means due within today up to but excluding tomorrow. Cases without a
                // due date are dropped by both due filters.
                q = q.Where(model => model.SrDueDate.HasValue && model.SrDueDate.Value >= today && model.SrDueDate.Value < tomorrow);
                break;
            case DueDate.PastDue:
                // Past due starts before today, so a case due earlier today counts as due today,
                // not past due. Other DueDate values add no condition.
                q = q.Where(model => model.SrDueDate.HasValue && model.SrDueDate.Value < today);
                break;
        }

        // An empty or whitespace search is ignored. Otherwise a case matches when the text appears
        // anywhere in its number or its name.
        if (!string.IsNullOrWhiteSpace(SearchQuery))
            q = q.Where(model => EF.Functions.Like(model.SrNumber, $"%{SearchQuery}%") ||
                                 EF.Functions.Like(model.SrName, $"%{SearchQuery}%"));

        // Without a user, the own-updates filter and the grouping are skipped entirely, so every
        // grouping behaves as unfiltered.
        if (currentUser is null)
            return q;

        if (FilterByCurrentUserUpdates)
            q = q.Where(model => model.UpdatedById == currentUser.Id);

        // My delegates to the LOTO ownership check with LotoMyCaseOwnership, and Initiated keeps
        // cases the user created. Any other grouping adds nothing.
        return Grouping switch
        {
            EntityGrouping.My => q.WhereLotoMyOwnershipMatches(dc, currentUser.Id, LotoMyCaseOwnership),
            EntityGrouping.Initiated => q.Where(model => model.CreatedById == currentUser.Id),
            _ => q
        };
    }

    /// <summary>
    /// Counts the cases the filters show, the open ones among them, and how many of all cases the
    /// filters hide.
    /// </summary>
    private async Task<EntityListSummaryBarModel> ResolveSummaryAsync(DataContext dc, User currentUser, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var shown = await GenerateCaseAllMatchingQueryForCountAsync(dc, true, currentUser, ct);
        // Grouping on a constant key gets both counts in one query. With no matching rows there is
        // no group, so FirstOrDefaultAsync returns null and the fallback gives zeros.
        var tallies = await shown
            .GroupBy(_ => 1)
            .Select(g => new
            {
                Total = g.Count(),
                Open = g.Count(it => it.StateId != null && !it.IsCancelled && !it.IsClosed && !it.IsSuspended)
            })
            .FirstOrDefaultAsync(ct) ?? new { Total = 0, Open = 0 };

        // This count ignores the screen's filters, so the hidden count is the difference. For
        // example, 40 total and 10 shown gives 30 hidden.
        var totalCount = await (await GetCaseListModelsAsync(dc, ct)).CountAsync(ct);

        return new EntityListSummaryBarModel
        {
            EntityNamePlural = AppResources.Cases,
            ShownItemsCount = tallies.Total,
            OpenItemsCount = tallies.Open,
            HiddenByFiltersItemsCount = totalCount - tallies.Total
        };
    }
}
