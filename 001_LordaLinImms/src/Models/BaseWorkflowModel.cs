/*
 * Holds an entity's name, its workflow list entries and whether the workflow object may be
 * updated.
 */
namespace LordaLin.Imms.Models;

public sealed class BaseWorkflowModel : ReactiveObject
{
    public string? EntityName { get; set; }
    public List<WorkflowListModel>? WorkflowListModels { get; set; }
    public bool CanUpdateWorkflowObject { get; set; }
}
