/*
 * Builds the case list for the pins of a drawing, or the export rows when an export configuration
 * is set. Execute returns an empty model when the drawing or its pins are missing. On the normal
 * path it can first count cases into All/Open/Closed segments, and it may replace SegmentName when
 * that name matches none of them; ApplySegment filters by that same property. It then loads one
 * page of cases and enriches each by SrId with device names, issue types, task progress and field
 * behaviors, each fetched in one batch for the whole page. Both paths fill category default
 * behaviors before building their result items.
 */
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Logging;
using System.Diagnostics;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Actions;

public sealed partial class GetDrawingCaseListModelsAction : IDataAction<CaseListDataModel>, IPageable
{
    public async Task<CaseListDataModel> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // The total timer is logged only on the export path and at the normal end; the early
        // return for a drawing without pins logs no completion.
        var totalStartTimestamp = Stopwatch.GetTimestamp();
        logger.LogInformation("Executing {TypeName} ...", TypeName);
        var dataModel = new CaseListDataModel();
        var pageable = this as IPageable;

        var drawingModel = DrawingModel;
        // With no drawing or no pins there is nothing to list, so the model goes back without
        // segments or cases being set here.
        if (drawingModel?.DrawingPins is null)
        {
            return dataModel;
        }

        // Export mode fills only ExportableModels and returns before segments and the paged case
        // list are computed.
        if (ExportConfig is not null)
        {
            dataModel.ExportableModels = await ResolveExportableCasesAsync(dc, ct);
            logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
            return dataModel;
        }

        var stepStartTimestamp = Stopwatch.GetTimestamp();

        // Segments
        if (CalculateSegments)
        {
            // Segment counts are queried only when unpaged or on the first page, so later pages
            // skip the count query and get the empty list assigned below.
            if (!pageable.IsPaged || pageable.Page == 0)
            {
                dataModel.Segments = await GetSegmentsAsync(dc, ct);
                logger.LogDebug("{TypeName} segments resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
                stepStartTimestamp = Stopwatch.GetTimestamp();
            }
        }

        // Guarantees a non-null list, so the lookups below and callers never see null, even when
        // segments were skipped.
        dataModel.Segments ??= [];

        // Select first segment if non selected or not found
        if (CalculateSegments)
        {
            if (!pageable.IsPaged || pageable.Page == 0)
            {
                // A missing or unknown SegmentName falls back to the first segment, which is
                // always All because GetSegmentsAsync adds it first. Example: with SegmentName
                // "Open" and zero cases, only All exists, so the name becomes All and ApplySegment
                // would not filter.
                if (dataModel.Segments.FirstOrDefault(it => it.Name == SegmentName) is null)
                {
                    SegmentName = dataModel.Segments.FirstOrDefault()?.Name;
                }
            }
        }

        dataModel.Models = await ResolveCasesAsync(dc, ct);
        logger.LogDebug("{TypeName} cases resolved. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
        stepStartTimestamp = Stopwatch.GetTimestamp();

        logger.LogInformation("{TypeName} completed. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(totalStartTimestamp));
        return dataModel;
    }

    private async Task<ICollection<CaseListModel>> ResolveCasesAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var stepStartTimestamp = Stopwatch.GetTimestamp();

        var query = GenerateCaseQuery(dc, false, true);
        logger.LogDebug("{TypeName} generate case query. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
        stepStartTimestamp = Stopwatch.GetTimestamp();

        // Offset is Page * PageSize, so page 2 with size 50 skips 100 rows and takes 50.
        if (this is IPageable pageable && pageable.IsPaged)
        {
            query = query
                .Skip(pageable.Offset)
                .Take(pageable.PageSize);
        }

        // The page is materialized first, so every lookup below queries only the SrIds of this
        // page.
        var caseModels = await query.ToArrayAsync(ct);
        await PopulateCategoryDefaultBehaviorsAsync(dc, caseModels, ct);

        // Resolve Device-Names dictionary
        Dictionary<long, List<string>> deviceNamesDictionary = await ResolveDeviceNamesDictionaryAsync(dc, caseModels, ct);

        // Resolve Issue-Types dictionary
        Dictionary<long, List<string>> issueTypesDictionary = await ResolveIssueTypesDictionaryAsync(dc, caseModels, ct);

        // Compute SR → (Done, Total) task-progress dictionary
        var tasksProgressDictionary = await GetCaseListModelsAction.ResolveTasksProgressDictionary(dc, caseModels, ct);

        var fieldBehaviorModels = await GetCaseListModelsAction.ResolveFieldBehaviorModelsDictionaryAsync(dc, caseModels, ct);
        var instanceSetting = await InstanceSettingQueries.GetInstanceSettingAsync(dc, ct);

        // Cases absent from a lookup dictionary get GetOrDefault's default. OnZoomHere is set only
        // on non-phone devices and only for cases whose pin is in the drawing; otherwise it stays
        // null.
        var result = caseModels.Select(model => new CaseListModel(
            model,
            deviceNamesDictionary.GetOrDefault(model.SrId),
            issueTypesDictionary.GetOrDefault(model.SrId),
            tasksProgressDictionary.GetOrDefault(model.SrId),
            fieldBehaviorModels.GetOrDefault(model.SrId),
            timeZoneOffsetProvider,
            instanceSetting)
        {
            OnZoomHere = AppDeviceIdiom.IsNotPhone && DrawingModel is not null && DrawingModel.IsPinInDrawing(DrawingObjectType.Case, model.SrId) ?
                DrawingModel.ZoomToPin : null
        }).ToArray();

        logger.LogDebug("{TypeName} fetch case list. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
        return result;
    }

    private async Task<ICollection<CaseExportableItemModel>> ResolveExportableCasesAsync(DataContext dc, CancellationToken ct)
    {
        ct.ThrowIfCancellationRequested();
        var stepStartTimestamp = Stopwatch.GetTimestamp();

        var exportableQuery = GenerateExportableCaseQuery(dc);
        logger.LogDebug("{TypeName} generate exportable case query. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
        stepStartTimestamp = Stopwatch.GetTimestamp();

        var exportableModels = await exportableQuery.ToArrayAsync(ct);
        // Category defaults are filled before the export details, in the same order as the normal
        // path.
        await PopulateCategoryDefaultBehaviorsAsync(dc, exportableModels, ct);
        await GetCaseListModelsAction.PopulateExportableDetailsAsync(dc, exportableModels, ct);

        // Behaviors are fetched once for all (ContractId, CategoryId, StateId) triples and matched
        // per row by the same tuple; a triple with no entry yields the default value.
        var fieldBehaviorsByState = await SRCategoryStateFieldBehaviorQueries.GetSRCategoryStateFieldBehaviorsAsync(
            dc,
            exportableModels.Select(model => (model.ContractId, model.CategoryId, model.StateId)),
            ct);

        var result = exportableModels.Select(model => new CaseExportableItemModel(
            model,
            fieldBehaviorsByState.GetValueOrDefault((model.ContractId, model.CategoryId, model.StateId)))).ToArray();

        logger.LogDebug("{TypeName} fetch exportable case list. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
        return result;
    }

    private async Task<IList<Segment>> GetSegmentsAsync(DataContext dc, CancellationToken ct)
    {
        var query = GenerateCaseQuery(dc, true, false);

        var segments = new List<Segment>();
        var stepStartTimestamp = Stopwatch.GetTimestamp();

        // Grouping on a constant puts every row in one group, so both counts come from a single
        // aggregate query. With no rows there is no group, FirstOrDefaultAsync yields null and the
        // counts fall back to zero.
        var projection = await query
            .GroupBy(_ => 1)
            .Select(g => new
            {
                All = g.Count(),
                Open = g.Count(it => it.StateId != null && !it.IsCancelled && !it.IsClosed && !it.IsSuspended)
            })
            .FirstOrDefaultAsync(ct) ?? new { All = 0, Open = 0 };

        var allCount = projection.All;

        segments.Add(new Segment() { Name = AppResources.All, Title = $"{AppResources.All} ({allCount})" });
        // With no cases only the All segment is returned; Open and Closed are left out.
        if (allCount != 0)
        {
            var openCount = projection.Open;
            // Closed is the rest of All; for example 10 cases with 7 open gives 3 closed. This
            // matches ApplySegment, where the Closed predicate is the exact negation of the Open
            // one.
            var closedCount = allCount - openCount;

            segments.Add(new Segment() { Name = "Open", Title = $"{AppResources.Open} ({openCount})" });
            segments.Add(new Segment() { Name = "Closed", Title = $"{AppResources.Closed} ({closedCount})" });
        }
        logger.LogDebug("{TypeName} segments. Elapsed: {Elapsed}", TypeName, StopwatchUtils.GetElapsedTime(stepStartTimestamp));
        return segments;
    }

    private IQueryable<T> ApplySegment<T>(IQueryable<T> q)
        where T : CaseListQueryModel
    {
        // The names "Open" and "Closed" must match the Segment names built in GetSegmentsAsync.
        // Any other value, including All and null, leaves the query unfiltered.
        return SegmentName switch
        {
            "Open" => q.Where(it => it.StateId != null && !it.IsCancelled && !it.IsClosed && !it.IsSuspended),
            "Closed" => q.Where(it => it.StateId == null || it.IsCancelled || it.IsClosed || it.IsSuspended),
            _ => q
        };
    }

    private static async Task<Dictionary<long, List<string>>> ResolveDeviceNamesDictionaryAsync(
        DataContext dc,
        CaseListQueryModel[] caseModels,
        CancellationToken ct)
    {
        // The set removes repeated SrIds before the Contains filter is sent to the database.
        var srIds = caseModels.Select(model => model.SrId).ToHashSet();

        // The inner join keeps only device issues whose device is also enabled, so a case without
        // such devices gets no entry in the dictionary.
        var query = dc.Set<DeviceIssue>()
            .Where(d => srIds.Contains(d.SrId) && !d.Disabled)
            .Join(dc.Set<Device>().Where(it => !it.Disabled),
                di => di.DeviceId,
                d => d.Id,
                (di, d) => new
                {
                    di.SrId,
                    d.Name
                });

        var models = await query.ToListAsync(ct);
        var dict = new Dictionary<long, List<string>>(srIds.Count);

        // Names are grouped by SrId in arrival order; a device linked twice to the same case
        // appears twice.
        foreach (var item in models)
        {
            if (!dict.TryGetValue(item.SrId, out var list))
            {
                list = [];
                dict[item.SrId] = list;
            }

            list.Add(item.Name);
        }

        return dict;
    }

    internal static async Task<Dictionary<long, List<string>>> ResolveIssueTypesDictionaryAsync(
        DataContext dc,
        CaseListQueryModel[] caseModels,
        CancellationToken ct)
    {
        var srIds = caseModels.Select(model => model.SrId).ToHashSet();

        // The issue types of a case are the symptoms recorded on its enabled device issues.
        var query = dc.Set<DeviceIssue>()
            .Where(d => srIds.Contains(d.SrId) && !d.Disabled)
            .Join( // JOIN SRSymptom
                dc.Set<SRSymptom>(),
                di => (long?)di.Id,
                s => s.DeviceIssueId,
                (di, s) => new { di.SrId, s.SymptomId }
            )
            .Join( // JOIN Symptom
                dc.Set<Symptom>()
                    .Where(it => !it.Disabled),
                x => x.SymptomId,
                it => (long?)it.Id,
                (x, it) => new { x.SrId, it.Name }
            );

        // Both joins are inner, so an issue without symptoms or with only disabled symptoms adds
        // no name.
        var models = await query.ToListAsync(ct);

        var dict = new Dictionary<long, List<string>>(srIds.Count);
        foreach (var item in models)
        {
            var srId = item.SrId;
            if (!dict.TryGetValue(srId, out var list))
            {
                list = [];
                dict[srId] = list;
            }

            list.Add(item.Name);
        }

        return dict;
    }

    private static async Task PopulateCategoryDefaultBehaviorsAsync(
        DataContext dc,
        IReadOnlyCollection<CaseListQueryModel> caseModels,
        CancellationToken ct)
    {
        // Default behaviors are looked up only for Problem categories that have an id.
        var categoryIds = caseModels
            .Where(model => model.CategoryType == MaintenanceCategoryType.Problem && model.CategoryId.HasValue)
            .Select(model => model.CategoryId!.Value)
            .Distinct()
            .ToHashSet();

        // When nothing qualifies, no model is touched at all, including Category.Type.
        if (categoryIds.Count == 0)
        {
            return;
        }

        // Rows are loaded untracked and then grouped in memory into one array per CategoryId.
        var behaviorsByCategory = (await dc.Set<SRCategoryFieldBehavior>()
                .AsNoTracking()
                .Where(behavior => categoryIds.Contains(behavior.CategoryId))
                .ToListAsync(ct))
            .GroupBy(behavior => behavior.CategoryId)
            .ToDictionary(group => group.Key, group => (ICollection<SRCategoryFieldBehavior>)group.ToArray());

        // Every model with a Category gets DefaultBehaviors assigned. A non-Problem category, or
        // one without behaviors, gets an empty collection because its id is not in the dictionary.
        foreach (var model in caseModels)
        {
            if (model.Category is null)
            {
                continue;
            }

            // An existing category Type is kept; only a null one is taken from the row's
            // CategoryType.
            model.Category.Type ??= model.CategoryType;
            model.Category.DefaultBehaviors = model.CategoryId.HasValue
                ? behaviorsByCategory.GetValueOrDefault(model.CategoryId.Value) ?? []
                : [];
        }
    }
}
