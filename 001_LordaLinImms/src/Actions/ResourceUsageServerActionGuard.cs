/*
 * Returns the server id of a work ticket resource usage. If the usage has none, it logs that the
 * edit is being skipped and throws ServerUpdateRollbackRequiredException.
 */
using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data.Entities;
using Microsoft.Extensions.Logging;

namespace LordaLin.Imms.Actions;

internal static class ResourceUsageServerActionGuard
{
    public static long RequireServerBackedWorkTicketUsage(ResourceUsage usage, ILogger logger, string usageType)
    {
        // A usage that has a SyncId returns it at once, and only one without a SyncId reaches the
        // log and the throw.
        if (usage.SyncId is { } syncId) return syncId;

        logger.LogInformation(
            "Skipping work ticket {UsageType} edit because resource usage [ID: {UsageId}, UUID: {Uuid}] has no SyncId",
            usageType,
            usage.Id,
            usage.Uuid);

        throw new ServerUpdateRollbackRequiredException($"Work ticket {usageType} was not created on the server.");
    }
}
