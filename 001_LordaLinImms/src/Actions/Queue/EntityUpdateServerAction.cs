using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using LordaLin.Imms.Models;
using LordaLin.Imms.Utilities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.Extensions.Logging;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DataRow = LordaLin.Imms.Data.DataRow;

namespace LordaLin.Imms.Actions.Queue;

using EntityState = Microsoft.EntityFrameworkCore.EntityState;

/// <summary>
///     Abstract base for actions that send entity updates to the server. Attachments are committed first, then
///     the updates defined by <see cref="CommitUpdates" />. On rollback the local changes are reverted.
/// </summary>
public abstract partial class EntityUpdateServerAction<TSnapshot> : ServerUpdateAction<TSnapshot>
    where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
{
    protected readonly IEventBus EventBus;
    protected readonly IHasUserSession HasUserSession;
    private readonly INetworkStatusMonitor networkStatusMonitor;
    private Dictionary<string, long>? customFieldSyncIds;
    private HashSet<EntityUpdateUploadedFileModel>? uploadedFileTypeModels;
    protected EntityUpdateServerAction(IFileManager fileManager, IEventBus eventBus,
        IHasUserSession hasUserSession, INetworkStatusMonitor networkStatusMonitor) : base(fileManager)
    {
        // Each dependency is rejected when null, so a misconfigured action fails at construction
        // rather than during a commit.
        EventBus = eventBus ?? throw new ArgumentNullException(nameof(eventBus));
        HasUserSession = hasUserSession ?? throw new ArgumentNullException(nameof(hasUserSession));
        this.networkStatusMonitor = networkStatusMonitor ??
                                    throw new ArgumentNullException(nameof(networkStatusMonitor));
    }

    /// <summary>
    /// Sealed so subclasses cannot change the order: attachments are committed before CommitUpdates
    /// runs, and an exception from CommitAttachments stops the updates from being sent.
    /// </summary>
    public sealed override async Task Commit(DataContext dc, ImmsClient client, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        ArgumentNullException.ThrowIfNull(client);
        await CommitAttachments(dc, client, ct);
        await CommitUpdates(dc, client, ct);
    }

    protected abstract Task CommitUpdates(DataContext dc, ImmsClient client, CancellationToken ct);

    protected abstract HttpRequestMessage GetHttpRequestForLogging(ImmsClient client);

    /// <summary>
    /// The default has no attachments and completes at once; subclasses override it to upload files
    /// before their updates.
    /// </summary>
    protected virtual Task CommitAttachments(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        return Task.CompletedTask;
    }

    public override async Task Rollback(DataContext dc, bool discarding = false, CancellationToken ct = default)
    {
        ArgumentNullException.ThrowIfNull(dc);
        if (Snapshot.Updates == null || Snapshot.Updates.Count == 0)
        {
            return;
        }

        var deferForeignKeysEnabled = false;
        var rollbackFailed = false;
        // Maps (entity type, original id) to the id the row has now. For example, a removed row 42
        // reinserted as 57 yields (T, 42) -> 57, so the update pass and later remapping follow it
        // to 57.
        var replacementEntityIds = new Dictionary<(Type EntityType, long EntityId), long>();

        try
        {
            // The transaction is disposed when the try block ends; if CommitAsync was not reached,
            // the partial restore is discarded with it.
            await using var tx = await dc.BeginTransactionAsync(ct);
            // Deferring foreign key checks until commit lets rows be deleted and reinserted in any
            // order without failing on intermediate states; violations still surface at commit.
            await dc.ExecuteSqlRawAsync("PRAGMA defer_foreign_keys = ON;", ct);
            deferForeignKeysEnabled = true;

            // First pass: the row of each record yielded by GetRollbackAddDeleteOrder is deleted
            // from its entity's table by id.
            foreach (var updateRecord in Snapshot.Updates.GetRollbackAddDeleteOrder())
            {
                await dc.BatchDeleteObjectsByIdsAsync(dc.GetTableName(updateRecord.EntityType), [updateRecord.EntityId],
                    false, ct);
            }

            // Removed rows are restored before updates, so the update pass can find them, or their
            // replacements, through the shared map.
            foreach (var updateRecord in Snapshot.Updates.Where(it => it.UpdateType == EntityUpdateType.Remove))
            {
                // A record whose old value is not a DataRow has nothing to restore from and is
                // skipped.
                if (updateRecord.OldValue is not DataRow row)
                {
                    continue;
                }

                await RestoreRemovedEntityAsync(dc, updateRecord, row, replacementEntityIds, ct);
            }

            foreach (var updateRecord in Snapshot.Updates.Where(it => it.UpdateType == EntityUpdateType.Update))
            {
                if (updateRecord.OldValue is not DataRow row)
                {
                    continue;
                }

                await RestoreUpdatedEntityAsync(dc, updateRecord, row, replacementEntityIds, ct);
            }

            await tx.CommitAsync(ct);
        }
        catch
        {
            rollbackFailed = true;
            throw;
        }
        finally
        {
            // Always reset defer_foreign_keys, even if rollback failed.
            // SQLite PRAGMAs are connection-level, so this must execute
            // on the same connection used for the rollback.
            if (deferForeignKeysEnabled)
            {
                try
                {
                    // CancellationToken.None lets the reset run even when the rollback was
                    // cancelled.
                    await dc.ExecuteSqlRawAsync("PRAGMA defer_foreign_keys = OFF;", CancellationToken.None);

                    var connection = dc.Database.GetDbConnection();
                    await using var verifyCmd = connection.CreateCommand();
                    verifyCmd.CommandText = "PRAGMA defer_foreign_keys;";
                    // The setting is read back on the same connection, and anything other than a
                    // long 0 counts as not reset.
                    var result = await verifyCmd.ExecuteScalarAsync(CancellationToken.None);
                    if (result is not long value || value != 0)
                    {
                        Logger.LogCritical(
                            "CRITICAL: defer_foreign_keys could not be reset after rollback (value={Value})", result);
                        // The connection is closed before throwing so it is not kept open with
                        // foreign key checks possibly still deferred.
                        await dc.Database.CloseConnectionAsync();
                        throw new InvalidOperationException(
                            "Failed to reset defer_foreign_keys — connection closed for safety");
                    }
                }
                catch (InvalidOperationException)
                {
                    // The verification failure is rethrown unchanged instead of being handled by
                    // the generic handler below.
                    throw;
                }
                catch (Exception ex)
                {
                    // For other reset errors the connection is closed on a best-effort basis. The
                    // error is rethrown only when the rollback itself succeeded; otherwise the
                    // original exception keeps propagating.
                    Logger.LogWarning(ex, "Failed to reset SQLite defer_foreign_keys after rollback");
                    try
                    {
                        await dc.Database.CloseConnectionAsync();
                    }
                    catch
                    {
                        /*best-effort*/
                    }

                    if (!rollbackFailed)
                    {
                        throw;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Restores the old column values of one updated entity by locating it, possibly under a
    /// replacement id, and building a property-to-value map from the snapshot row. It clears owned
    /// references missing from the snapshot, then saves the changed properties group by group, each
    /// group behind its own savepoint.
    /// </summary>
    private static async Task RestoreUpdatedEntityAsync(DataContext dc, EntityUpdateRecord record, DataRow row,
        IDictionary<(Type EntityType, long EntityId), long> replacementEntityIds,
        CancellationToken ct)
    {
        if (row.Cells == null || row.Cells.Count == 0)
        {
            return;
        }

        // Records for types not in the model, rows with no cells, entities that cannot be found
        // and tables without a name leave nothing to restore.
        var entityType = dc.Model.FindEntityType(record.EntityType);
        if (entityType == null)
        {
            return;
        }

        var entity = await FindEntityForRestoreAsync(dc, record, row, replacementEntityIds, ct);
        if (entity == null)
        {
            return;
        }

        var entry = dc.Entry(entity);

        var tableName = entityType.GetTableName();
        if (tableName == null)
        {
            return;
        }

        // The table identifier maps snapshot column names to properties, including those of owned
        // types stored in the same table.
        var storeObject = StoreObjectIdentifier.Table(tableName, entityType.GetSchema());
        // Savepoints need the transaction opened by Rollback, so calling this outside it throws.
        var currentTransaction = dc.Database.CurrentTransaction ??
                                 throw new InvalidOperationException("Rollback requires an active transaction");

        // The map skips cells ShouldPreserveCurrentValue keeps current and columns with no
        // property. It also skips key, shadow and discriminator properties. Each remaining value
        // is converted from its stored form and passed through RemapRestoreValue with the
        // replacement map.
        var restoreValues = row.Cells
            .Where(cell => !ShouldPreserveCurrentValue(entry, cell))
            .Select(cell => new
            {
                Property = FindPropertyByColumnName(entityType, storeObject, cell.Column),
                ProviderValue = cell.Value
            })
            .Where(it => it.Property != null && !it.Property.IsPrimaryKey() && !it.Property.IsShadowProperty() &&
                         it.Property.Name != DataEntity.DiscriminatorColumn)
            .Select(it =>
            {
                var value = ConvertFromProviderValue(it.Property!, it.ProviderValue);
                return new
                {
                    Property = it.Property!,
                    Value = RemapRestoreValue(it.Property!, value, replacementEntityIds)
                };
            })
            .ToDictionary(it => it.Property, it => it.Value);

        var snapshotAbsentOwnedEntries = new List<ReferenceEntry>();
        PruneSnapshotAbsentOwnedValues(entry, entityType, restoreValues, snapshotAbsentOwnedEntries);
        // When pruning leaves no values and no owned references to clear, the entity already
        // matches what can be restored.
        if (restoreValues.Count == 0 && snapshotAbsentOwnedEntries.Count == 0)
        {
            return;
        }

        // Each collected owned reference is set to null and its tracked target marked Deleted. One
        // save applies these before any property group runs.
        foreach (var ownedEntry in snapshotAbsentOwnedEntries)
        {
            if (ownedEntry.TargetEntry is not null)
            {
                ownedEntry.TargetEntry.State = EntityState.Deleted;
            }

            ownedEntry.CurrentValue = null;
        }

        if (snapshotAbsentOwnedEntries.Count > 0)
        {
            await dc.SaveChangesAsync(ct);
        }

        // Groups are processed largest first.
        var propertyGroups = BuildRestorePropertyGroups(entityType, restoreValues.Keys)
            .OrderByDescending(it => it.Count)
            .ToList();

        for (var groupIndex = 0; groupIndex < propertyGroups.Count; groupIndex++)
        {
            var propertyGroup = propertyGroups[groupIndex];
            var changedProperties = new List<(IProperty Property, RestorePropertyAccessor Accessor)>();
            foreach (var property in propertyGroup)
            {
                // Values IsConceptualNullAssignment flags are skipped.
                if (IsConceptualNullAssignment(property, restoreValues[property], entityType))
                {
                    continue;
                }

                // Owned entries are created only when a non-null value is being restored. Only
                // properties whose current value differs from the snapshot value become
                // candidates.
                if (TryGetRestorePropertyAccessor(dc, entry, property, restoreValues[property] != null,
                        out var accessor) &&
                    !Equals(accessor.CurrentValue, restoreValues[property]))
                {
                    // A value that refers to a principal not in the database is skipped instead of
                    // being written.
                    if (await ReferencesMissingPrincipalAsync(dc, accessor.Entry, restoreValues, property,
                            restoreValues[property], ct))
                    {
                        continue;
                    }

                    changedProperties.Add((property, accessor));
                }
            }

            if (changedProperties.Count == 0)
            {
                continue;
            }

            // The name combines entity id and group index, e.g. entity 42, group 1 gives
            // "rollback_restore_42_1".
            var savepointName = $"rollback_restore_{record.EntityId}_{groupIndex}";
            await currentTransaction.CreateSavepointAsync(savepointName, ct);
            foreach (var changedProperty in changedProperties)
            {
                changedProperty.Accessor.CurrentValue = restoreValues[changedProperty.Property];
            }

            try
            {
                await dc.SaveChangesAsync(ct);
            }
            catch (Exception ex) when (IsConstraintViolation(ex))
            {
                // On a constraint violation only this group is undone in the database. Reloading
                // the entry then resets the tracked values, so the next group's save does not
                // resend the rejected ones.
                await currentTransaction.RollbackToSavepointAsync(savepointName, ct);
                await entry.ReloadAsync(ct);
            }
        }
    }

    /// <summary>
    /// Restores one removed row. If the original id exists, or a replacement row can be found, only
    /// the map is updated. Otherwise the raw row is inserted behind a savepoint; on a constraint
    /// violation the insert is undone and the search is retried, and the exception is rethrown only
    /// if that also fails.
    /// </summary>
    private static async Task RestoreRemovedEntityAsync(DataContext dc, EntityUpdateRecord record, DataRow row,
        IDictionary<(Type EntityType, long EntityId), long> replacementEntityIds,
        CancellationToken ct)
    {
        if (row.Cells == null || row.Cells.Count == 0)
        {
            return;
        }

        if (await dc.FindAsync(record.EntityType, [record.EntityId], ct) != null)
        {
            // An existing row under the original id maps to itself, so later lookups resolve
            // without searching.
            replacementEntityIds[(record.EntityType, record.EntityId)] = record.EntityId;
            return;
        }

        var replacementId =
            await FindRemovedEntityReplacementIdAsync(dc, record.EntityType, row, replacementEntityIds, ct);
        if (replacementId != null)
        {
            replacementEntityIds[(record.EntityType, record.EntityId)] = replacementId.Value;
            return;
        }

        var currentTransaction = dc.Database.CurrentTransaction ??
                                 throw new InvalidOperationException("Rollback requires an active transaction");
        var savepointName = $"rollback_restore_remove_{record.EntityId}";
        await currentTransaction.CreateSavepointAsync(savepointName, ct);

        try
        {
            var insertedId = await dc.Database.GetDbConnection().InsertRowAsync(row, OnConflict.Default, ct);
            if (insertedId != null)
            {
                // A null inserted id leaves the map without an entry for this record.
                replacementEntityIds[(record.EntityType, record.EntityId)] = insertedId.Value;
            }
        }
        catch (Exception ex) when (IsConstraintViolation(ex))
        {
            await currentTransaction.RollbackToSavepointAsync(savepointName, ct);
            replacementId =
                await FindRemovedEntityReplacementIdAsync(dc, record.EntityType, row, replacementEntityIds, ct);
            if (replacementId != null)
            {
                replacementEntityIds[(record.EntityType, record.EntityId)] = replacementId.Value;
                return;
            }

            throw;
        }
    }

    /// <summary>
    /// Looks for a logical replacement first. A search by composite key follows only for SRSymptom,
    /// SRInitialSymptom, WTAssignee and SRAssignee; every other type returns null.
    /// </summary>
    private static async Task<long?> FindRemovedEntityReplacementIdAsync(DataContext dc,
        [DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)]
        Type entityType, DataRow row,
        IDictionary<(Type EntityType, long EntityId), long> replacementEntityIds, CancellationToken ct)
    {
        var logicalReplacementId = await FindLogicalReplacementEntityIdAsync(dc, entityType, row, ct);
        if (logicalReplacementId != null)
        {
            return logicalReplacementId;
        }

        if (entityType == typeof(SRSymptom) || entityType == typeof(SRInitialSymptom) ||
            entityType == typeof(WTAssignee) || entityType == typeof(SRAssignee))
        {
            return await FindCompositeKeyReplacementEntityIdAsync(dc, entityType, row, replacementEntityIds, ct);
        }

        return null;
    }

    /// <summary>
    /// Empty SyncId or Uuid cells (null, DBNull or long 0) always keep the current value. An empty
    /// SyncStatus cell is kept only when the entity's current SyncId is positive. For example,
    /// SyncStatus 0 with current SyncId 15 is preserved, but with SyncId 0 it is restored.
    /// </summary>
    private static bool ShouldPreserveCurrentValue(EntityEntry entry, DataCell cell)
    {
        return cell.Column switch
        {
            "SyncId" or "Uuid" when cell.Value == null || cell.Value == DBNull.Value || cell.Value is long syncId &&
                                    syncId == 0 => true,
            "SyncStatus" when cell.Value == null || cell.Value == DBNull.Value ||
                              (cell.Value is long syncStatus && syncStatus == 0) =>
                entry.Property("SyncId").CurrentValue is long currentSyncId && currentSyncId > 0,
            _ => false
        };
    }

    private static IProperty? FindPropertyByColumnName(IEntityType entityType, StoreObjectIdentifier storeObject,
        string columnName)
    {
        return FindPropertyByColumnName(entityType, storeObject, columnName, new HashSet<IEntityType>());
    }

    /// <summary>
    /// Searches the type's own properties, then recurses through owned navigations on the dependent
    /// side; the first match wins. The visited set stops a type from being searched twice, which
    /// prevents endless recursion.
    /// </summary>
    private static IProperty? FindPropertyByColumnName(IEntityType entityType, StoreObjectIdentifier storeObject,
        string columnName, ISet<IEntityType> visitedEntityTypes)
    {
        if (!visitedEntityTypes.Add(entityType))
        {
            return null;
        }

        var property = entityType.GetProperties()
            .FirstOrDefault(it => it.GetColumnName(storeObject) == columnName);
        if (property is not null)
        {
            return property;
        }

        foreach (var navigation in entityType.GetNavigations().Where(navigation =>
                     navigation.ForeignKey.IsOwnership && navigation.IsOnDependent))
        {
            property = FindPropertyByColumnName(navigation.TargetEntityType, storeObject, columnName,
                visitedEntityTypes);
            if (property is not null)
            {
                return property;
            }
        }

        return null;
    }

    /// <summary>
    /// Turns a stored cell value into the property's CLR type. Null and DBNull become null, and the
    /// mapping's value converter runs first. Nullable types are unwrapped, and an already matching
    /// value is returned as is. Enums parse from a name or convert from a number, and Guids parse
    /// from text. Anything else goes through Convert.ChangeType with the invariant culture. For
    /// example, long 3 for an int property becomes int 3.
    /// </summary>
    private static object? ConvertFromProviderValue(IProperty property, object? value)
    {
        if (value is null or DBNull)
        {
            return null;
        }

        var converter = property.GetTypeMapping().Converter;
        if (converter is not null)
        {
            value = converter.ConvertFromProvider(value);
        }

        if (value is null)
        {
            return null;
        }

        var targetType = Nullable.GetUnderlyingType(property.ClrType) ?? property.ClrType;
        if (targetType.IsInstanceOfType(value))
        {
            return value;
        }

        if (targetType.IsEnum)
        {
            return value is string enumName ? Enum.Parse(targetType, enumName) : Enum.ToObject(targetType, value);
        }

        if (targetType == typeof(Guid) && value is string guidText)
        {
            return Guid.Parse(guidText);
        }

        return Convert.ChangeType(value, targetType, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Looks up the entity under its original id first, then under an id already in the map, then
    /// through the logical and composite-key searches. Every hit is recorded in the map. A mapped
    /// id whose row is gone yields null without searching further.
    /// </summary>
    private static async ValueTask<object?> FindEntityForRestoreAsync(DataContext dc, EntityUpdateRecord record,
        DataRow row,
        IDictionary<(Type EntityType, long EntityId), long> replacementEntityIds, CancellationToken ct)
    {
        var entity = await dc.FindAsync(record.EntityType, [record.EntityId], ct);
        if (entity != null)
        {
            replacementEntityIds[(record.EntityType, record.EntityId)] = record.EntityId;
            return entity;
        }

        if (replacementEntityIds.TryGetValue((record.EntityType, record.EntityId), out var mappedEntityId))
        {
            return await dc.FindAsync(record.EntityType, [mappedEntityId], ct);
        }

        var replacementId = await FindLogicalReplacementEntityIdAsync(dc, record.EntityType, row, ct) ??
                            await FindCompositeKeyReplacementEntityIdAsync(dc, record.EntityType, row,
                                replacementEntityIds, ct);
        if (replacementId == null)
        {
            return null;
        }

        replacementEntityIds[(record.EntityType, record.EntityId)] = replacementId.Value;
        return await dc.FindAsync(record.EntityType, [replacementId.Value], ct);
    }

    /// <summary>
    /// Properties declared on something other than an entity type yield no accessor. Properties of
    /// owned types are reached through TryResolveOwnedEntry from the root entry, with
    /// createIfMissing passed through. The accessor pairs the resolved entry with the property's
    /// entry.
    /// </summary>
    private static bool TryGetRestorePropertyAccessor(DbContext dc, EntityEntry rootEntry, IProperty property,
        bool createIfMissing, out RestorePropertyAccessor accessor)
    {
        if (property.DeclaringType is not IEntityType propertyEntityType)
        {
            accessor = default;
            return false;
        }

        var entry = rootEntry;
        if (propertyEntityType != rootEntry.Metadata &&
            !TryResolveOwnedEntry(dc, rootEntry, propertyEntityType, createIfMissing, out entry))
        {
            accessor = default;
            return false;
        }

        var propertyEntry = entry.Property(property.Name);
        accessor = new RestorePropertyAccessor(entry, propertyEntry);
        return true;
    }
}
