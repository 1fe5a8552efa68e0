/*
 * Declares the action's inputs: the drawing, segment choice, paging, status and symptom filters,
 * case ids, search text and export settings. The injected time-zone provider and logger are used
 * by the execution logic in the other part of the class.
 */
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Queries;
using LordaLin.Imms.Models;
using LordaLin.Imms.Models.QueryModels;
using LordaLin.Imms.Utilities;

// ReSharper disable once CheckNamespace
namespace LordaLin.Imms.Actions;

/// <summary>
/// Get Service Request list for pins in a drawing.
/// </summary>
public sealed partial class GetDrawingCaseListModelsAction(
    ITimeZoneOffsetProvider timeZoneOffsetProvider,
    ILogger logger) : IDataAction<CaseListDataModel>, IPageable
{
    // ReSharper disable once MemberHidesStaticFromOuterClass
    private const string TypeName = nameof(GetDrawingCaseListModelsAction);

    public DrawingModel? DrawingModel { get; init; }

    /// <summary>
    /// Settable because Execute replaces an unknown name with the first segment's name.
    /// </summary>
    public string? SegmentName { get; set; }
    public int Page { get; init; }
    /// <summary>
    /// With the default size, page 3 starts at offset 150; a negative Page or a non-positive
    /// PageSize makes Offset 0.
    /// </summary>
    public int PageSize { get; init; } = 50;

    public long SelectedStatusId { get; init; }
    public HashSet<long>? SelectedSymptomIds {  get; init; }

    public bool CalculateSegments { get; init; }
    public HashSet<long>? CaseIds { get; init; }

    public string? SearchQuery { get; init; }
    public ExportConfiguration? ExportConfig { get; init; }

    /// <inheritdoc />
    public int Offset => Page >= 0 && PageSize > 0 ? Page * PageSize : 0;
}
