/*
 * Immutable case data that CaseListModel reads in its CaseModel constructor and builds in
 * CreateCaseModel; FieldBehaviorModel defaults to the shared default model.
 */
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Models;

public sealed class CaseModel : BaseModel
{
    public DateTime? DueDate { get; init; }
    public DueDateType DueDateType { get; init; }
    public string? LocationName { get; init; }
    public bool IsLocationSet { get; init; }
    public SRFieldBehaviorModel FieldBehaviorModel { get; init; } = SRFieldBehaviorListModel.Default;
    public DateTime? ReportedOnDate { get; init; }
    public DateTime? ReportedOn { get; init; }
    public string? TimeZoneOffset { get; init; }
    /// <summary>
    /// CaseListModel treats a zero on either axis as no pin.
    /// </summary>
    public float DrawingPinX { get; init; }
    public float DrawingPinY { get; init; }
    public (int Total, int Complete)? TasksProgress { get; init; }
}
