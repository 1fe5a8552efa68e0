/*
 * Derives an identity key for DTOs and entities so that two objects can be matched without
 * reference equality. The two comparers use it for equality and hashing, and the mapper uses it
 * for cycle checks.
 */
using System.Collections;
using LordaLin.Imms.Client;

namespace LordaLin.Imms.Data;

public static class UniqueKey
{

	private sealed class EqualityComparerImpl<T> : IEqualityComparer<T>
	{
		bool IEqualityComparer<T>.Equals(T x, T y)
		{
			// Two objects that both have no key give null, and so compare equal here.
			return Equals(Of(x), Of(y));
		}

		int IEqualityComparer<T>.GetHashCode(T obj)
		{
			return Of(obj)?.GetHashCode() ?? 0;
		}
	}

	public static readonly IEqualityComparer<DataEntity> EntityComparer = new EqualityComparerImpl<DataEntity>();

	public static readonly IEqualityComparer<IClassCode> ModelComparer = new EqualityComparerImpl<IClassCode>();

	/// <summary>
	/// Order: an EavValue_DTO gives its Uuid, and any IHasId with a non-zero Id gives that Id. A
	/// DataEntity then tries SyncId, composite key and non-empty Uuid, then a (type, Id) tuple.
	/// Other objects try composite key, then non-empty Uuid. Anything else gives null.
	/// </summary>
	public static object Of(object obj)
	{
		switch (obj)
		{
			case EavValue_DTO dto:
				return dto.Uuid;
			case IHasId model:
			{
				if (model.Id != 0)
					return model.Id;
				break;
			}
		}

		switch (obj)
		{
			case DataEntity entity:
			{
				if (entity.SyncId is { } syncId)
					return syncId;
				if (obj is IHasCompositeKey { CompositeKey: { } key1 })
					return key1;
				if (obj is IHasUUID { Uuid: var uuid } && !string.IsNullOrEmpty(uuid))
					return uuid;
				// The runtime type is part of the key, so entities of different types with the
				// same Id get different keys.
				if (entity.Id != 0)
					return new Tuple<Type, long>(entity.GetType(), entity.Id);

				break;
			}
			case IHasCompositeKey { CompositeKey: { } key1 }:
				return key1;
			case IHasUUID { Uuid: var uuid }:
				if (string.IsNullOrEmpty(uuid))
					break;
				return uuid;
		}

		return null;
	}

	public static object CompositeOf(object key1, object key2)
	{
		// Returns null only when both parts are null. One null part still gives a tuple.
		if (key1 is null && key2 is null)
			return null;
		return Tuple.Create(key1, key2);
	}
}
