/*
 * Each method logs one entry at Debug level whose message-template placeholders take the arguments
 * in order, so providers that keep structured data can filter by entity, phase or reason. The side
 * bar, version and behavior arguments are generic, so callers pass any type and the provider
 * decides how it is rendered. No state is kept.
 */
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// One log line for each step of a case list's detail selection (request, activation, return,
/// bread crumb restore), so a selection that did not show its details can be followed in the log.
/// </summary>
public static class ListLineLogger
{
    /// <summary>
    /// Fetched from Diagnostics.Logging on every access rather than stored in a field.
    /// </summary>
    private static ILogger Logger => Diagnostics.Logging.GetLogger(typeof(ListLineLogger));

    public static void LogDetailSelection<TSideBar>(string phase, long entityId, long? previousEntityId, bool selectionChanged, TSideBar sideBarConstraint)
        => Logger.LogDebug("List detail selection {Phase}: entity {EntityId}, previous {PreviousEntityId}, changed {SelectionChanged}, side bar {SideBar}",
            phase, entityId, previousEntityId, selectionChanged, sideBarConstraint);

    /// <summary>
    /// Extends the selection entry with the request version, details behavior and the blocked,
    /// pending and loading flags at that moment.
    /// </summary>
    public static void LogDetailSelectionActivation<TSideBar, TVersion, TBehavior>(string phase, long entityId, long? previousEntityId, bool selectionChanged,
        TSideBar sideBarConstraint, TVersion requestVersion, TBehavior detailsBehavior, bool blocked, bool pending, bool isLoadingDetails)
        => Logger.LogDebug("List detail activation {Phase}: entity {EntityId}, previous {PreviousEntityId}, changed {SelectionChanged}, side bar {SideBar}, request {RequestVersion}, behavior {DetailsBehavior}, blocked {Blocked}, pending {Pending}, loading {Loading}",
            phase, entityId, previousEntityId, selectionChanged, sideBarConstraint, requestVersion, detailsBehavior, blocked, pending, isLoadingDetails);

    public static void LogActivationBlocked<TSideBar>(long entityId, long? previousEntityId, TSideBar sideBarConstraint)
        => Logger.LogDebug("List detail activation blocked: entity {EntityId}, previous {PreviousEntityId}, side bar {SideBar}",
            entityId, previousEntityId, sideBarConstraint);

    /// <summary>
    /// The reason is free text chosen by the caller and shown in parentheses.
    /// </summary>
    public static void LogActivationReturn(string reason, long entityId, long? previousEntityId)
        => Logger.LogDebug("List detail activation returned ({Reason}): entity {EntityId}, previous {PreviousEntityId}",
            reason, entityId, previousEntityId);

    /// <summary>
    /// The restore decision is made by the caller; it is only recorded here.
    /// </summary>
    public static void LogBreadCrumbRestoreDecision(long entityId, long? currentSelectedEntityId, long? lastBreadCrumbEntityId, bool shouldRestore)
        => Logger.LogDebug("List bread crumb restore: entity {EntityId}, selected {SelectedEntityId}, last bread crumb {BreadCrumbEntityId}, restore {ShouldRestore}",
            entityId, currentSelectedEntityId, lastBreadCrumbEntityId, shouldRestore);
}
