/*
 * Reads two values for one device issue in a single untracked projection: the issue's own SyncId
 * and the SyncId of its related Sr entity. Both are returned in a DeviceIssueServerIds record, and
 * either field may be null.
 */
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Data.Queries;

internal static class DeviceIssueQueries
{
    public static Task<DeviceIssueServerIds> GetDeviceIssueServerIdsAsync(
        this DbContext dc,
        long deviceIssueId,
        CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);

        // SingleAsync throws if no issue has this id.
        return dc.Set<DeviceIssue>()
            .AsNoTracking()
            .Where(issue => issue.Id == deviceIssueId)
            .Select(issue => new DeviceIssueServerIds(
                issue.SyncId,
                issue.Sr.SyncId))
            .SingleAsync(ct);
    }
}

internal sealed record DeviceIssueServerIds(
    long? DeviceIssueId,
    long? CaseId);
