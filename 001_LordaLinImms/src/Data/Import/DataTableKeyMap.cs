/*
 * Maps DataModelKeys to row ids for one table, where a key may carry an Id part, a custom key
 * part, or both. It keeps indexes from each part to the row id and from the row id to the combined
 * key. A row first found by one part therefore becomes reachable by the other once both have been
 * seen.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Import;

public sealed class DataTableKeyMap: IDataTableIdMap<DataModelKey> {
	private static readonly IEqualityComparer<object?> KeyComparer = Utilities.StructuralEqualityComparer<object>.Default;

	private readonly IDataTableIdGenerator idGenerator;
	private readonly IDictionary<long, long> idMap;
	private readonly IDictionary<object?, long> keyMap;
	private readonly IDictionary<long, DataModelKey> keySet;
	private readonly ISet<long> newIdSet = new HashSet<long>();

	public DataTableKeyMap(
			string name,
			IDataTableIdGenerator idGenerator,
			IDictionary<DataModelKey, long>? idMap = null) {
		Name = name ?? throw new ArgumentNullException(nameof(name));
		this.idGenerator = idGenerator ?? throw new ArgumentNullException(nameof(idGenerator));
		this.idMap = new Dictionary<long, long>();
		keyMap = new Dictionary<object?, long>(KeyComparer);
		keySet = new Dictionary<long, DataModelKey>();
		if (idMap != null) {
			foreach (var (key, id) in idMap) {
				RegisterExisting(id, key);
			}
		}
	}

	public string Name { get; }

	public int Count => keySet.Count;

	public ICollection<DataModelKey> Keys => keySet.Values;

	public ICollection<long> Ids => keySet.Keys;

	public long GetOrAdd(DataModelKey key) {
		if (!TryGetId(key, out long id)) {
			id = idGenerator.NewId(Name);
			newIdSet.Add(id);
		}
		// Registration runs even for a known row, merging new key parts into it. GetOrAdd(Id 3)
		// draws row 1, GetOrAdd(Id 3, Key K) finds row 1 and adds K, and GetOrAdd(Key K) then
		// returns 1.
		Register(id, key);
		return id;
	}

	internal void RegisterExisting(long id, DataModelKey key) {
		// Throws when a seeded key resolves to a different row than the one given. Seeded ids are
		// not marked as new.
		if (TryGetId(key, out long found) && found != id) {
			throw new InvalidOperationException($"Conflicting existing key map entry for {key}");
		}
		Register(id, key);
	}

	public bool TryGetId(DataModelKey key, out long id) {
		// The custom key part, compared structurally, is checked before the Id part.
		if (key.HasKey && keyMap.TryGetValue(key.Key, out id)) {
			return true;
		}
		if (key.HasId && idMap.TryGetValue(key.Id, out id)) {
			return true;
		}
		id = 0;
		return false;
	}

	public bool IsNewId(long id) => newIdSet.Contains(id);

	private void Register(long id, DataModelKey key) {
		// Returns early when the row's combined key already includes the new key. Otherwise the
		// merged key is re-indexed by both parts.
		if (keySet.TryGetValue(id, out var currentKey) && currentKey.Includes(key)) {
			return;
		}
		var combinedKey = currentKey.CombineWith(key);
		keySet[id] = combinedKey;
		if (combinedKey.HasId) {
			idMap[combinedKey.Id] = id;
		}
		if (combinedKey.HasKey) {
			keyMap[combinedKey.Key] = id;
		}
	}
}
