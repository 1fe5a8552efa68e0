/*
 * Holds the base type for database records and a reflection helper that reconciles object
 * references among entities before Entity Framework saves them. DataEntity tracks an id, an
 * optional sync id and a sync status, and bases equality on those ids plus any composite key or
 * uuid. The helper caches, per runtime type, the readable and writable properties that hold other
 * entities. NormalizeRefs and UpgradeRefs walk those properties depth first and swap in the
 * mapper's instances, detaching the replaced copies. DetachStaleRefs drops duplicate tracked
 * entries, and DeferCircularDependencies nulls optional references that form cycles, returning an
 * action that restores them after the save.
 */
using System.Collections.Concurrent;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Reflection;

using LordaLin.Imms.Client;
using LordaLin.Imms.Diagnostics;
using LordaLin.Imms.Utilities;

using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;
using Microsoft.EntityFrameworkCore.Metadata;
using Microsoft.EntityFrameworkCore.Metadata.Builders;
using Microsoft.Extensions.Logging;

using Newtonsoft.Json;

namespace LordaLin.Imms.Data;

using EntityState = Microsoft.EntityFrameworkCore.EntityState;
using INavigation = Microsoft.EntityFrameworkCore.Metadata.INavigation;

/// <summary>
/// Defines a database record <see cref="LordaLin.Imms.Client.IHasUUID.Uuid"/>
/// </summary>
[JsonObject]
public abstract class DataEntity : DataObject, IEquatable<DataEntity>
{
	public static readonly string DiscriminatorColumn = "DTYPE";

	long id;
	long? syncId;
	DataSyncStatus syncStatus;

	[Key]
	public long Id
	{
		get => id;
		set => SetProperty(ref id, value);
	}
	public long? SyncId
	{
		get => syncId;
		set => SetProperty(ref syncId, value);
	}
	public DataSyncStatus SyncStatus
	{
		get => syncStatus;
		set => SetProperty(ref syncStatus, value);
	}

	/// <summary>
	/// Any argument that is not a DataEntity becomes null through the cast, so the result is false.
	/// </summary>
	public override bool Equals(object? obj) => Equals(obj as DataEntity);
	public bool Equals(DataEntity? obj)
	{
		if (ReferenceEquals(this, obj)) return true;
		if (obj is null) return false;
		if (GetType() != obj.GetType()) return false;
		// Types must match exactly, so a subclass never equals its base even with the same keys.
		// An entity with no id, sync id, composite key or uuid only equals itself.
		if (id == 0 && syncId is null && (this as IHasCompositeKey)?.CompositeKey is null
			&& (this as IHasUUID)?.Uuid is null) return false;
		// All four parts must match: two entities with Id 5, where one has SyncId 7 and the other
		// none, are not equal.
		return id == obj.id && syncId == obj.syncId
			&& Equals((this as IHasCompositeKey)?.CompositeKey, (obj as IHasCompositeKey)?.CompositeKey)
			&& Equals((this as IHasUUID)?.Uuid, (obj as IHasUUID)?.Uuid);
	}
	/// <summary>
	/// Uses the same four values as Equals, so entities that compare equal also hash alike.
	/// </summary>
	public override int GetHashCode() => HashCode.Combine(id, syncId
		, (this as IHasCompositeKey)?.CompositeKey
		, (this as IHasUUID)?.Uuid);
	protected void Configure<T>(EntityTypeBuilder<T> entity) where T : DataEntity
	{
		// Makes SyncId unique within the table of any entity type configured through this method.
		entity.HasIndex(p => p.SyncId).IsUnique();
	}
	/// <summary>
	/// The right operand is typed as object, so comparing with a value of another type gives false,
	/// and null == null gives true through ReferenceEquals.
	/// </summary>
	public static bool operator ==(DataEntity? x, object? y)
	{
		return ReferenceEquals(x, y)
			|| x is not null && x.Equals(y);
	}
	public static bool operator !=(DataEntity? x, object? y)
	{
		return !(x == y);
	}

	/// <summary>
	/// Only the IsReference flag marks partial data; every other status counts as a full record.
	/// </summary>
	public bool HasFullRecordData() { return !SyncStatus.HasFlag(DataSyncStatus.IsReference); }
}

static class DataEntityRefHelper
{
	static readonly ConcurrentDictionary<Type, IList<PropertyInfo>> EntityProperties = new();
	[RequiresUnreferencedCode("Uses reflection to access entity properties")]
	static IEnumerable<PropertyInfo> GetEntityProperties([DynamicallyAccessedMembers(DynamicallyAccessedMemberTypes.PublicProperties | DynamicallyAccessedMemberTypes.NonPublicProperties)] Type entityType)
	{
		// IsSubclassOf is strict, so a property declared exactly as DataEntity is not included,
		// only those typed as a derived class.
		return EntityProperties.GetOrAdd(entityType, type => type
			.GetRuntimeProperties()
			.Where(it => it.PropertyType.IsSubclassOf(typeof(DataEntity))
				&& it is { CanRead: true, CanWrite: true })
			.ToArray());
	}

	[RequiresUnreferencedCode("Uses reflection to access entity properties")]
	internal static void NormalizeRefs(DbContext dc, DataMapper mapper)
	{
		// Both sets are compared with DataEntity.Equals, so two instances with the same keys yield
		// only one starting point.
		var entities = dc.ChangeTracker.Entries<DataEntity>().Select(it => it.Entity)
			.Concat(mapper.ObjectMap.Values.OfType<DataEntity>())
			.ToHashSet();
		var processed = new HashSet<DataEntity>();

		foreach (var entity in entities)
			NormalizeRefs(dc, mapper, entity, processed);
	}

	[RequiresUnreferencedCode("Uses reflection to access entity properties")]
	static void NormalizeRefs(DbContext dc, DataMapper mapper, DataEntity entity, ISet<DataEntity> processed)
	{
		// Stops on cycles and on entities already handled, including instances equal by key to one
		// already processed.
		if (!processed.Add(entity)) return;

		var properties = GetEntityProperties(entity.GetType());

		foreach (var property in properties)
			try
			{
				var value = (DataEntity?)property.GetValue(entity);

				if (value is null) continue;

				// The child is normalized first, so its own references already point at mapped
				// instances.
				NormalizeRefs(dc, mapper, value, processed);

				var key = UniqueKey.Of(value);
				// Skips values with no key or no mapped instance, values that already are the
				// mapped instance, and mapped instances whose type the property cannot hold.
				if (key is null || !mapper.ObjectMap.TryGetValue(key, out var target)
					|| ReferenceEquals(value, target)
					|| !property.PropertyType.IsInstanceOfType(target)) continue;

				// The replaced copy is detached so the context does not track two instances with
				// the same key.
				var dce = dc.Entry(value);
				if (dce.State != EntityState.Detached) dce.State = EntityState.Detached;

				NormalizeRefs(dc, mapper, (DataEntity)target, processed);

				property.SetValue(entity, target);
			}
			catch (TargetInvocationException ex)
			{
				// A failing getter or setter is reported as ignored, and the loop continues with
				// the remaining properties.
				ExceptionHandler.OnIgnoredException(new InvalidDataException($"{entity.GetType()}[{entity.SyncId}].{property.Name}", ex));
			}
	}

	[RequiresUnreferencedCode("Uses reflection to access entity properties")]
	internal static void UpgradeRefs(DbContext dc, DataMapper mapper, DataEntity oldEntity, DataEntity newEntity)
	{
		// Caches per type whether any entity property could hold oldEntity, so only possible
		// owners are walked.
		var types = new Dictionary<Type, bool>();

		var entities = dc.ChangeTracker.Entries<DataEntity>().Select(it => it.Entity)
			.Concat(mapper.ObjectMap.Values.OfType<DataEntity>())
			.Where(it => types.GetOrAdd(it.GetType(), type =>
				GetEntityProperties(type)
				.Any(p => p.PropertyType.IsInstanceOfType(oldEntity)))
			).ToHashSet();
		var processed = new HashSet<DataEntity>();

		foreach (var entity in entities)
			UpgradeRefs(dc, entity, oldEntity, newEntity, processed);
	}

	[RequiresUnreferencedCode("Uses reflection to access entity properties")]
	static void UpgradeRefs(DbContext dc, DataEntity owner, DataEntity oldEntity, DataEntity newEntity, ISet<DataEntity> processed)
	{
		if (!processed.Add(owner)) return;

		var properties = GetEntityProperties(owner.GetType());

		foreach (var property in properties)
			try
			{
				if (!property.PropertyType.IsInstanceOfType(oldEntity)) continue;

				var value = (DataEntity?)property.GetValue(owner);

				if (value is null) continue;

				UpgradeRefs(dc, value, oldEntity, newEntity, processed);

				// Only the exact oldEntity instance is replaced, not copies that are equal by key.
				if (!ReferenceEquals(value, oldEntity)) continue;

				var dce = dc.Entry(value);
				if (dce.State != EntityState.Detached) dce.State = EntityState.Detached;

				property.SetValue(owner, newEntity);
			}
			catch (TargetInvocationException ex)
			{
				ExceptionHandler.OnIgnoredException(new InvalidDataException($"{owner.GetType()}[{owner.SyncId}].{property.Name}", ex));
			}
	}
	/// <summary>
	/// For each key held by more than one tracked entry, detaches every entry except the mapper's
	/// instance. If the mapper has no instance for the key, it logs an error and leaves all entries
	/// attached.
	/// </summary>
	internal static void DetachStaleRefs(DbContext dc, DataMapper mapper)
	{
		var conflicts =
			from it in dc.ChangeTracker.Entries<DataEntity>()
			group it by UniqueKey.Of(it.Entity) into g
			where g.Key is not null && g.Count() > 1
			select g;

		foreach (var group in conflicts)
			foreach (var it in group)
			{
				var id = group.Key;
				var entity = it.Entity;
				if (id is not null && mapper.ObjectMap.TryGetValue(id, out var target))
				{
						if (!ReferenceEquals(entity, target) && it.State != EntityState.Detached)
							it.State = EntityState.Detached;
				}
				else Logging.GetLogger(typeof(DataEntityRefHelper)).LogError("Conflict by Id: {Id}, Type: {Type}", id, entity.GetType().FullName);
			}
	}
	/// <summary>
	/// Returns null when no reference was cleared, so the caller has to invoke the result only if
	/// it is non-null.
	/// </summary>
	internal static Action? DeferCircularDependencies(DbContext dc, CancellationToken ct)
	{
		Action? deferred = null;
		var visited = new HashSet<object>();

		foreach (var entry in dc.ChangeTracker.Entries<DataEntity>().Where(it => it.State != EntityState.Unchanged).ToArray())
		{
			ct.ThrowIfCancellationRequested();
			switch (entry.State)
			{
				case not (EntityState.Detached or EntityState.Unchanged):
					// A deleted dependent whose deleted principal cascades is left out of the
					// save, relying on the cascade to remove it.
					if (entry.State == EntityState.Deleted
						&& entry.References.Any(it => it.TargetEntry?.State == EntityState.Deleted
							&& it.Metadata is INavigation { ForeignKey.DeleteBehavior: DeleteBehavior.Cascade }))
					{
						entry.State = EntityState.Detached;
						continue;
					}

					// Only optional foreign keys declared on this entry's type are considered,
					// since only these may be set to null temporarily.
					foreach (var reference in entry.References)
						if (reference.Metadata is INavigation { ForeignKey: { IsRequired: false } foreignKey } navigation
							&& foreignKey.DeclaringEntityType.IsAssignableFrom(reference.Metadata.DeclaringEntityType)
							&& reference.TargetEntry is not null)
						{
							// The visited set is reset for each reference and seeded with the
							// entry, so every search starts clean.
							visited.Clear();
							visited.Add(entry.Entity);

							if (HasCircularReference(entry.Entity, reference.TargetEntry, visited))
							{
								var oldValue = reference.CurrentValue;
								// The closure captures this reference and its old value, and the
								// caller runs it after the save.
								deferred += () => reference.CurrentValue = oldValue; // Restore value after save
								reference.CurrentValue = null;
							}
						}
					break;
			}
		}
		return deferred;
	}
	/// <summary>
	/// Depth-first search. For A referencing B and B referencing A, B is added to {A}, B's
	/// reference equals A, so the result is true. Reaching any entity twice also counts as a cycle.
	/// </summary>
	static bool HasCircularReference(DataEntity entity, EntityEntry targetEntry, ISet<object> visited)
	{
		if (!visited.Add(targetEntry.Entity)) return true;

		if (targetEntry.References.Any(it => it.CurrentValue == entity)) return true; // Circular detected

		foreach (var reference in targetEntry.References)
			if (reference.TargetEntry is not null
				&& HasCircularReference(entity, reference.TargetEntry, visited)) return true;

		return false;
	}
}
