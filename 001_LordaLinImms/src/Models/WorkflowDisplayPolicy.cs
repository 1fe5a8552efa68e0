/*
 * Decides which workflow sections to show and which actions are allowed, and builds a count
 * summary for logging. Create keeps only sections that have rows visible under the update
 * permission. That same flag is copied into all three capability flags. The summary counts the
 * unfiltered list, so its numbers can exceed what is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LordaLin.Imms.Models;

public static class WorkflowDisplayPolicy
{
    public static WorkflowDisplayPolicyResult Create(
        IEnumerable<WorkflowListModel> sections,
        bool canUpdateWorkflowObject,
        string entityType = null,
        long? entityId = null,
        long? userId = null,
        string emptyWorkflowResultReason = null)
    {
        // A null input becomes an empty list. ToList materializes the input once, so the filter
        // and the summary read the same snapshot.
        var sourceSections = sections?.ToList() ?? [];
        var visibleSections = sourceSections
            .Where(section => HasVisibleRows(section, canUpdateWorkflowObject))
            .ToList();

        return new WorkflowDisplayPolicyResult
        {
            VisibleSections = visibleSections,
            CanOpenWorkflowItems = canUpdateWorkflowObject,
            CanCreateTransitions = canUpdateWorkflowObject,
            CanCreateOptionalTasks = canUpdateWorkflowObject,
            Summary = WorkflowDiagnosticsSummary.Create(
                sourceSections,
                canUpdateWorkflowObject,
                entityType,
                entityId,
                userId,
                emptyWorkflowResultReason)
        };
    }

    private static bool HasVisibleRows(WorkflowListModel section, bool canUpdateWorkflowObject)
    {
        // Tasks and state updates always make a section visible; a transition or optional tasks do
        // so only when updating is allowed. For example, a section holding only a transition is
        // shown when canUpdateWorkflowObject is true and hidden when it is false.
        return (section.Tasks?.Count ?? 0) > 0
            || (section.StateUpdates?.Count ?? 0) > 0
            || (canUpdateWorkflowObject && section.Transition != null)
            || (canUpdateWorkflowObject && (section.OptionalTasks?.Count ?? 0) > 0);
    }
}

public sealed class WorkflowDisplayPolicyResult
{
    /// <summary>
    /// Defaults to an empty list; Summary stays null unless it is set.
    /// </summary>
    public IReadOnlyList<WorkflowListModel> VisibleSections { get; init; } = [];
    public bool CanOpenWorkflowItems { get; init; }
    public bool CanCreateTransitions { get; init; }
    public bool CanCreateOptionalTasks { get; init; }
    public WorkflowDiagnosticsSummary Summary { get; init; }
}

public sealed class WorkflowDiagnosticsSummary
{
    public string EntityType { get; init; }
    public long? EntityId { get; init; }
    public long? UserId { get; init; }
    public bool CanUpdateWorkflowObject { get; init; }
    public int WorkflowModelCount { get; init; }
    public int TaskCount { get; init; }
    public int StateUpdateCount { get; init; }
    public int TransitionCount { get; init; }
    public int OptionalTaskCount { get; init; }
    public string EmptyWorkflowResultReason { get; init; }

    public static WorkflowDiagnosticsSummary Create(
        IReadOnlyCollection<WorkflowListModel> sections,
        bool canUpdateWorkflowObject,
        string entityType = null,
        long? entityId = null,
        long? userId = null,
        string emptyWorkflowResultReason = null)
    {
        // A null collection is treated as empty, so the counts become zero and the reason is kept.
        sections ??= [];

        return new WorkflowDiagnosticsSummary
        {
            EntityType = entityType,
            EntityId = entityId,
            UserId = userId,
            CanUpdateWorkflowObject = canUpdateWorkflowObject,
            WorkflowModelCount = sections.Count,
            TaskCount = sections.Sum(section => section.Tasks?.Count ?? 0),
            StateUpdateCount = sections.Sum(section => section.StateUpdates?.Count ?? 0),
            TransitionCount = sections.Count(section => section.Transition != null),
            OptionalTaskCount = sections.Sum(section => section.OptionalTasks?.Count ?? 0),
            EmptyWorkflowResultReason = sections.Count == 0
                ? emptyWorkflowResultReason
                : null
        };
    }

    public string ToLogMessage()
    {
        // Null values print as empty text after "=", because string concatenation and
        // interpolation both treat null as empty.
        return string.Join(", ",
            "EntityType=" + EntityType,
            $"EntityId={EntityId}",
            $"UserId={UserId}",
            $"CanUpdateWorkflowObject={CanUpdateWorkflowObject}",
            $"WorkflowModelCount={WorkflowModelCount}",
            $"TaskCount={TaskCount}",
            $"StateUpdateCount={StateUpdateCount}",
            $"TransitionCount={TransitionCount}",
            $"OptionalTaskCount={OptionalTaskCount}",
            "EmptyWorkflowResultReason=" + EmptyWorkflowResultReason);
    }
}
