using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Linq.Expressions;
using System.Net.Http;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using LordaLin.Imms.Actions;
using LordaLin.Imms.Client;
using LordaLin.Imms.Data;
using LordaLin.Imms.Data.Entities;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Storage;

namespace LordaLin.Imms.Actions.Queue;

public abstract partial class EntityUpdateServerAction<TSnapshot> : ServerUpdateAction<TSnapshot> where TSnapshot : IServerUpdateSnapshot, IEntityUpdateSnapshot
{
    private async Task RefreshEavFilesAsync(DataContext dc, ImmsClient client, CancellationToken ct)
    {
        // Each value kind is checked separately so a null or empty collection skips only its own
        // refresh; a snapshot that is not IHasActionWithEavValues matches no case.
        switch ((Snapshot as IHasActionWithEavValues))
        {
            case { ChoiceValues: { } choiceValues } when choiceValues.Any():
                await RefreshCustomFieldValuesAsync(dc, choiceValues, GetChoiceSyncIdsAsync, ct);
                break;
        }

        switch ((Snapshot as IHasActionWithEavValues))
        {
            case { DatetimeValues: { } datetimeValues } when datetimeValues.Any():
                await RefreshCustomFieldValuesAsync(dc, datetimeValues, GetDatetimeSyncIdsAsync, ct);
                break;
        }

        switch ((Snapshot as IHasActionWithEavValues))
        {
            case { DoubleValues: { } doubleValues } when doubleValues.Any():
                await RefreshCustomFieldValuesAsync(dc, doubleValues, GetDoubleSyncIdsAsync, ct);
                break;
        }

        switch ((Snapshot as IHasActionWithEavValues))
        {
            case { LongValues: { } longValues } when longValues.Any():
                await RefreshCustomFieldValuesAsync(dc, longValues, GetLongSyncIdsAsync, ct);
                break;
        }

        switch ((Snapshot as IHasActionWithEavValues))
        {
            case { StringValues: { } stringValues } when stringValues.Any():
                await RefreshCustomFieldValuesAsync(dc, stringValues, GetStringSyncIdsAsync, ct);
                break;
        }

        switch ((Snapshot as IHasActionWithEavValues))
        {
            case { DeletedValues: { } deletedValues } when deletedValues.Any():
                await RefreshDeletedValuesAsync(dc, deletedValues, ct);
                break;
        }

        switch ((Snapshot as IHasActionWithEavValues))
        {
            case { DeletedFileValues: { } deletedFileValues } when deletedFileValues.Any():
                await RefreshDeletedFilesAsync(dc, deletedFileValues, ct);
                break;
        }

        switch ((Snapshot as IHasActionWithEavValues))
        {
            // File uploads run last, after all value and deletion refreshes, and are passed false
            // for the flag.
            case { FileValues: { } fileValues } when fileValues.Any():
                await UploadEavFilesAsync(dc, client, fileValues, false, ct);
                break;
        }
    }

    private async Task<long?> GetSyncIdToUseAsync<[DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.All)] TEntity>(DataContext dc, string? uuid, long? syncId, CancellationToken ct)
        where TEntity : DataEntity
    {
        // No-tracking, because only the Id is read and nothing here is saved.
        var set = dc.Set<TEntity>()
            .AsNoTracking();

        // A SyncId of zero or less is treated as absent and skips straight to the Uuid fallback.
        if (syncId.HasValue && syncId > 0)
        {
            var itemBySyncId = await set
                .Where(it => it.SyncId == syncId.Value)
                .Select(it => (long?)it.Id)
                .FirstOrDefaultAsync(ct);

            // A SyncId with no local match falls through to the Uuid lookup instead of returning
            // null.
            if (itemBySyncId.HasValue)
            {
                return itemBySyncId;
            }
        }

        // Fallback: if the client sent a 0 or unknown SyncId, try resolving by Uuid if possible
        if (dc.Model.FindEntityType(typeof(TEntity))?.FindProperty("Uuid") != null && !string.IsNullOrWhiteSpace(uuid))
        {
            // The model check alone does not prove a public string CLR property named Uuid, so it
            // is confirmed by reflection before the predicate is built.
            var prop = typeof(TEntity).GetProperty("Uuid", BindingFlags.Public | BindingFlags.Instance);
            if (prop != null && prop.PropertyType == typeof(string))
            {
                var param = Expression.Parameter(typeof(TEntity), "it");
                // The predicate is built as an expression tree so EF Core can translate it to SQL
                // for any TEntity that has a Uuid, without a shared interface.
                var body = Expression.Equal(Expression.Property(param, prop), Expression.Constant(uuid));
                var predicate = Expression.Lambda<Func<TEntity, bool>>(body, param);
                
                // Returns null when no row has the Uuid; with several matches, whichever row the
                // query yields first is used.
                return await set
                    .Where(predicate)
                    .Select(it => it.Id)
                    .FirstOrDefaultAsync(ct);
            }
        }

        // Reached when the entity has no Uuid property or the given uuid is null or whitespace.
        return null;
    }

#if RESTORE_ACCESSOR_COPY // one-of-several copy: EntityUpdateServerAction.FileUpload.cs holds the record struct its callers construct and deconstruct
    private readonly partial struct RestorePropertyAccessor : IEquatable<RestorePropertyAccessor>
    {
        public void Deconstruct(out EntityEntry Entry, out PropertyEntry PropertyEntry)
        {
            Entry = this.Entry;
            PropertyEntry = this.PropertyEntry;
        }
    }
#endif
}
