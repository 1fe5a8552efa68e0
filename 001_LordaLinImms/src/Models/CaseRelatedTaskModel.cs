/*
 * ReactiveUI source-generated, change-notifying properties hold a related task and its form field
 * name.
 */
namespace LordaLin.Imms.Models;

public sealed partial class CaseRelatedTaskModel : BaseShouldReloadModel
{
    public long? SyncId { get; init; }

    [ReactiveUI.SourceGenerators.Reactive] private TaskModel taskModel;
    [ReactiveUI.SourceGenerators.Reactive] private string formFieldName;
}
