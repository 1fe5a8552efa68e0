using LordaLin.Imms.Actions.Queue;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Actions;

/// <summary>
/// Get new files from update records.
/// </summary>
public sealed class GetNewFilesForUpdateFromSnapshotAction : IDataAction<IEnumerable<FileMetaData>>
{
    /// <summary>
    /// Create this class.
    /// </summary>
    /// <param name="updateRecords">Update records to transform.</param>
    public GetNewFilesForUpdateFromSnapshotAction(ISet<EntityUpdateRecord> updateRecords)
    {
        this.updateRecords = updateRecords;
    }

    /// <summary>
    /// Get the update records.
    /// </summary>
    private ISet<EntityUpdateRecord> updateRecords;
    
    /// <summary>
    /// Get or set the UserSyncId.
    /// </summary>
    public long UserSyncId { get; init; }

    /// <inheritdoc/>
    public async Task<IEnumerable<FileMetaData>> Execute(DataContext dc, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        
        // A null set is handled like an empty one, so the constructor may be given null without
        // failing here.
        var records = updateRecords ?? new HashSet<EntityUpdateRecord>();
        if (records.Count == 0)
        {
            // With no records there is nothing to look up, so the database is never queried.
            return [];
        }

        // Only this lookup is scoped by UserSyncId; the custom-field lookup below does not take
        // it.
        var updateFiles = await records.ToNewFilesForUpdateFromSnapshotAsync(dc, UserSyncId, ct);
        var eavFiles = await records.ToNewEavFilesFromSnapshotAsync(dc, ct);

        // The result lists update files first, then custom-field files, and keeps any duplicates
        // between them.
        return updateFiles
            .Select(f => f.MetaData)
            .Concat(eavFiles.Select(f => f.Value));
    }
}
