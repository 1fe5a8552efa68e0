/*
 * Logs one information-level summary of the workflow sections available for an entity. The
 * arguments go to WorkflowDisplayPolicy.Create, and only its Summary is used, so the logged
 * entity, user and count fields are the values the policy reports.
 */
using Microsoft.Extensions.Logging;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Diagnostics;

/// <summary>
/// Logs a summary of the workflow sections available for an entity.
/// </summary>
public static class WorkflowDiagnosticsLoggingExtensions
{
    public static void LogWorkflowDiagnostics(
        this ILogger logger,
        IReadOnlyCollection<WorkflowListModel> workflowSections,
        bool canUpdateWorkflowObject,
        string entityType,
        long? entityId,
        long? userId,
        string? emptyWorkflowResultReason = null)
    {
        // The null check comes before the policy is built, so a missing logger fails before any
        // summary work is done.
        ArgumentNullException.ThrowIfNull(logger);

        var summary = WorkflowDisplayPolicy.Create(
            workflowSections,
            canUpdateWorkflowObject,
            entityType,
            entityId,
            userId,
            emptyWorkflowResultReason).Summary;

        // Named placeholders bind to the arguments by position, so the ten placeholders and the
        // ten summary values must stay in the same order.
        logger.LogInformation(
            "Workflow diagnostics: EntityType={EntityType}, EntityId={EntityId}, UserId={UserId}, " +
            "CanUpdateWorkflowObject={CanUpdateWorkflowObject}, WorkflowModelCount={WorkflowModelCount}, " +
            "TaskCount={TaskCount}, StateUpdateCount={StateUpdateCount}, TransitionCount={TransitionCount}, " +
            "OptionalTaskCount={OptionalTaskCount}, EmptyWorkflowResultReason={EmptyWorkflowResultReason}",
            summary.EntityType,
            summary.EntityId,
            summary.UserId,
            summary.CanUpdateWorkflowObject,
            summary.WorkflowModelCount,
            summary.TaskCount,
            summary.StateUpdateCount,
            summary.TransitionCount,
            summary.OptionalTaskCount,
            summary.EmptyWorkflowResultReason);
    }
}
