/*
 * Restricts case list queries to the cases pinned on DrawingModel and applies the drawing screen's
 * filters. GenerateCaseQuery starts from GetCaseListModelsAction.BuildDetailedCaseQuery, and the
 * exportable query applies the same filters to the exportable set. Both require DrawingModel to be
 * set before they run.
 */
using Microsoft.EntityFrameworkCore;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Actions;

public sealed partial class GetDrawingCaseListModelsAction : IDataAction<CaseListDataModel>, IPageable
{
    /// <summary>
    /// The drawing's pinned cases with the screen's filters. <paramref name="forSegments"/> leaves
    /// the selected segment out, so the segment counts cover every filtered case.
    /// </summary>
    private IQueryable<CaseListQueryModel> GenerateCaseQuery(DataContext dc, bool forSegments, bool orderQuery)
    {
        var query = ApplyDrawingFilters(dc, GetCaseListModelsAction.BuildDetailedCaseQuery(dc));
        if (!forSegments)
        {
            query = ApplySegment(query);
        }

        // SrId breaks ties between equal names, so the order stays stable across pages.
        return orderQuery
            ? query.OrderBy(model => model.SrName).ThenBy(model => model.SrId)
            : query;
    }

    private IQueryable<CaseListExportableQueryModel> GenerateExportableCaseQuery(DataContext dc)
    {
        return ApplySegment(ApplyDrawingFilters(dc, dc.Set<CaseListExportableQueryModel>().AsNoTracking()));
    }

    private IQueryable<T> ApplyDrawingFilters<T>(DataContext dc, IQueryable<T> q)
        where T : CaseListQueryModel
    {
        // Pin ids are taken in memory from the drawing, only for case pins, and duplicates
        // collapse. With no case pins, nothing matches.
        var pinnedCaseIds = DrawingModel!.DrawingPins
            .Where(pin => pin.EntityType == DrawingObjectType.Case)
            .Select(pin => pin.EntityId)
            .ToHashSet();
        q = q.Where(model => pinnedCaseIds.Contains(model.SrId));

        // A null or empty CaseIds list adds no condition; otherwise it narrows the pinned set
        // further.
        if (CaseIds is { Count: > 0 })
            q = q.Where(model => CaseIds.Contains(model.SrId));

        // A status id of zero or less means any status.
        if (SelectedStatusId > 0)
            q = q.Where(model => model.StateId == SelectedStatusId);

        if (SelectedSymptomIds is { Count: > 0 })
        {
            var symptoms = dc.Set<SRSymptom>();
            q = q.Where(model => symptoms.Any(symptom => symptom.SrId == model.SrId &&
                                                         symptom.SymptomId.HasValue &&
                                                         SelectedSymptomIds.Contains(symptom.SymptomId.Value)));
        }

        // Whitespace-only search is ignored; otherwise the text may appear anywhere in the number
        // or the name.
        if (!string.IsNullOrWhiteSpace(SearchQuery))
            q = q.Where(model => EF.Functions.Like(model.SrNumber, $"%{SearchQuery}%") ||
                                 EF.Functions.Like(model.SrName, $"%{SearchQuery}%"));

        return q;
    }
}
