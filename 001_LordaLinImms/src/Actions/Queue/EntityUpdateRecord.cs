/*
 * Describes one change to a stored entity: its type, id, kind of change and old and new row
 * values. It also offers helpers over collections of such records. Equality ignores the values, so
 * a set keeps at most one record per entity type, id and kind of change. SyncId and Uuid come from
 * the old row for updates and removals, and from the new row for additions. Add and Update records
 * without a SyncId count as unsynchronized. Other helpers load the entity, or the files named by
 * Add records, from a database context, and list Add records in reverse for rollback.
 */
using System.Diagnostics.CodeAnalysis;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using DataRow = LordaLin.Imms.Data.DataRow;

namespace LordaLin.Imms.Actions.Queue;

public sealed class EntityUpdateRecord : IEquatable<EntityUpdateRecord>
{
    [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
    public required Type EntityType { get; init; }
    
    /// <summary>
    /// EntityId is part of equality and the hash code, so it should only change while the record is
    /// outside any hash set.
    /// </summary>
    public long EntityId { get; set; }
    
    public required EntityUpdateType UpdateType { get; init; }
    
    public object? OldValue { get; set; }
    
    public object? NewValue { get; set; }
    
    // Ensure only one of each type per entity of the same type/id
    public bool Equals(EntityUpdateRecord? other)
    {
        // A null other is never equal. The same instance is equal without comparing fields.
        return other is not null &&
               (ReferenceEquals(this, other) || EntityType == other.EntityType &&
                   EntityId == other.EntityId &&
                   UpdateType == other.UpdateType);
    }

    public override bool Equals(object? obj)
    {
        return ReferenceEquals(this, obj) || obj is EntityUpdateRecord other && Equals(other);
    }

    public override int GetHashCode()
    {
        // Combines the same three fields that Equals compares, so equal records hash alike.
        return HashCode.Combine(EntityType, EntityId, (int)UpdateType);
    }

    public override string ToString()
    {
        var syncId = this.GetSyncId();
        var uuid = this.GetUuid();
        
        // Produces text such as "Add: UpdateFile { Id: 7, SyncId: 3 }". A part is left out when
        // its value is missing.
        var snippet = new System.Text.StringBuilder($"{UpdateType}: {EntityType.Name} {{ Id: {EntityId}");
        
        if (syncId.HasValue)
            snippet.Append($", SyncId: {syncId}");
        if (string.IsNullOrEmpty(uuid) is false)
            snippet.Append($", Uuid: {uuid}");
        
        snippet.Append(" }");
        
        return snippet.ToString();
    }
}

public static class EntityUpdateRecordExtensions
{
    public static IEnumerable<EntityUpdateRecord> Unsynchronized<TEntity>(
        this IEnumerable<EntityUpdateRecord> records)
    {
        // Keeps unsynchronized records whose entity type is TEntity or derives from it.
        return records.Unsynchronized().Where(it => typeof(TEntity).IsAssignableFrom(it.EntityType));
    }
    
    public static async Task<TEntity?> FindEntityAsync<TEntity>(
        this EntityUpdateRecord record, DataContext dc,
        CancellationToken ct = default) where TEntity : DataEntity
    {
        ArgumentNullException.ThrowIfNull(dc);
        
        // A mismatched type throws before any database lookup is made.
        if (typeof(TEntity).IsAssignableFrom(record.EntityType) is false)
            throw new InvalidCastException($"{record.EntityType} => {typeof(TEntity)}");
        
        // Looks up the entity by its primary key through the context and returns null when no row
        // has that id.
        return (TEntity?)(await dc.FindAsync(record.EntityType, [record.EntityId], ct));
    }

    public static Task<DataEntity?> FindEntityAsync(
        this EntityUpdateRecord record, DataContext dc,
        CancellationToken ct = default)
    {
        return record.FindEntityAsync<DataEntity>(dc, ct);
    }

    public static async Task<IEnumerable<UpdateFile>> ToAllFilesForUpdateFromSnapshotAsync(
        this IEnumerable<EntityUpdateRecord>? updates, 
        DbContext dc,
        CancellationToken ct = default)
    {
        if (updates is null)
            return [];
        
        // Only Add records whose type is exactly UpdateFile are used; subclasses are not.
        var fileIds = updates
            .Where(it => it.UpdateType is EntityUpdateType.Add && it.EntityType == typeof(UpdateFile))
            .Select(it => it.EntityId)
            .ToList();

        // Returns early so that no query runs with an empty id list.
        if (fileIds.Count is 0)
            return [];

        return await dc.Set<UpdateFile>()
            .Include(it => it.MetaData)
            .Where(it => fileIds.Contains(it.Id))
            .ToListAsync(ct);
    }

    public static async Task<IEnumerable<UpdateFile>> ToNewFilesForUpdateFromSnapshotAsync(
        this IEnumerable<EntityUpdateRecord>? updates, 
        DbContext dc, long userSyncId,
        CancellationToken ct = default)
    {
        if (updates is null)
            return [];
        
        var fileIds = updates
            .Where(it => it.UpdateType is EntityUpdateType.Add && it.EntityType == typeof(UpdateFile))
            .Select(it => it.EntityId)
            .ToList();

        if (fileIds.Count is 0)
            return [];

        return await dc.Set<UpdateFile>()
            .Include(it => it.MetaData)
            .Where(it => fileIds.Contains(it.Id) && (it.MetaData.SyncId == null || it.MetaData.User.SyncId != userSyncId))
            .ToListAsync(ct);
    }
    
    public static async Task<IEnumerable<EavFile>> ToNewEavFilesFromSnapshotAsync(
        this IEnumerable<EntityUpdateRecord>? updates, 
        DbContext dc,
        CancellationToken ct = default)
    {
        if (updates is null)
            return [];
        
        var fileIds = updates
            .Where(it => it.UpdateType is EntityUpdateType.Add && 
                         it.EntityType.IsSubclassOf(typeof(EavFile)))
            .Select(it => it.EntityId)
            .ToList();

        if (fileIds.Count is 0)
            return [];

        return await dc.Set<EavFile>()
            .Include(it => it.Value)
            .Where(it => fileIds.Contains(it.Id))
            .ToListAsync(ct);
    }

    public static long? GetSyncId(this EntityUpdateRecord record)
    {
        // Update and Remove read the old row and Add reads the new one. A value that is not a
        // DataRow gives null.
        if ((record.UpdateType is EntityUpdateType.Update or EntityUpdateType.Remove
             ? record.OldValue
             : record.NewValue) is not DataRow dataRow)
        {
            return null;
        }
        
        if (dataRow.TryGetValue("SyncId", out var oValue) is false)
        {
            return null;
        }
            
        // A missing key gives null, and so does a value that is not a boxed long; a boxed int is
        // one example.
        return oValue as long?;
    }

    public static string? GetUuid(this EntityUpdateRecord record)
    {
        if ((record.UpdateType is EntityUpdateType.Update or EntityUpdateType.Remove
             ? record.OldValue
             : record.NewValue) is not DataRow dataRow)
        {
            return null;
        }
        
        if (dataRow.TryGetValue("Uuid", out var oValue) is false)
        {
            return null;
        }
            
        // Returns null when the value is not a string.
        return oValue as string;
    }

    private static IEnumerable<EntityUpdateRecord> Unsynchronized(
        this IEnumerable<EntityUpdateRecord> records)
    {
        // Remove records are never unsynchronized. Add and Update records count as unsynchronized
        // only when GetSyncId finds no SyncId.
        return records
            .Where(it => it.UpdateType is EntityUpdateType.Add or EntityUpdateType.Update &&
                         it.GetSyncId().HasValue is false);
    }
    
    public static IEnumerable<EntityUpdateRecord> GetRollbackAddDeleteOrder(this IEnumerable<EntityUpdateRecord>? records)
    {
        if (records is null)
            return [];

        // Removals are ignored. The Add records come back in the reverse of their enumeration
        // order.
        return records
            .Where(it => it.UpdateType == EntityUpdateType.Add)
            .Reverse();
    }
}
