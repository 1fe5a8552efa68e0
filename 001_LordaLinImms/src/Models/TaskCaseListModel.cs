/*
 * Reactive list row for a case tied to a task. The state name, the colors and the related-to label
 * are computed from the init-only state, the priority color and the source field. IsRelated and
 * ShowMore are source-generated reactive properties that notify bound views when they change.
 */
using JetBrains.Annotations;

using LordaLin.Imms.Client;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Utilities;

using ReactiveUI.SourceGenerators;

namespace LordaLin.Imms.Models;

public sealed partial class TaskCaseListModel : ReactiveObject
{
    public long Id { get; init; }
    public long? SyncId { get; init; }
    public MaintenanceCategoryType? CategoryType { get; set; }
    public required string CategoryName { get; init; }
    public required string? IssueType { get; init; }
    public WorkFormAttributeDefinition? CreatedFromField { get; init; }
    public string? Summary { get; set; }
    public required SRState State { get; init; }
    public bool IsOpen { get; init; }
    public DateTime? DueDate { get; init; }
    public DateTime? Created { get; init; }
    public DateTime? Updated { get; init; }
    public DateTime? Closed { get; init; }
    public int PriorityColor { get; init; }
    public bool IsLotoCase { get; init; }
    public bool IsLotoLocked { get; init; }
    public CaseCategoryIconKind CategoryIconKind { get; init; }

    public string StateName => State.Name;
    public int StateArgbColor => State.Color.ToArgbColor();
    public int PriorityArgbColor => PriorityColor.ToArgbColor();
    /// <summary>
    /// Falls back to the ThisTask resource when the case was not created from a form field.
    /// </summary>
    public string RelatedTo => CreatedFromField?.Name ?? AppResources.ThisTask;

    [Reactive, UsedImplicitly]
    public partial bool IsRelated { get; set; }

    [Reactive, UsedImplicitly]
    public partial bool ShowMore { get; set; }

    /// <summary>
    /// Defaults to CaseCompactCardDisplayModel.Empty, so bindings have a value when no card is
    /// supplied.
    /// </summary>
    public CaseCompactCardDisplayModel CompactCard { get; init; } = CaseCompactCardDisplayModel.Empty;
}
