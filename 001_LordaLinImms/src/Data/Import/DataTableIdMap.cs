/*
 * Maps keys of one table to row ids and draws missing ids from a shared generator under the
 * table's name. It remembers which ids it generated itself.
 */
using System;
using System.Collections.Generic;

namespace LordaLin.Imms.Data.Import;

public sealed class DataTableIdMap<TKey>: IDataTableIdMap<TKey> where TKey : notnull {
	private readonly IDataTableIdGenerator idGenerator;
	private readonly IDictionary<TKey, long> idMap;
	private readonly ISet<long> newIdSet = new HashSet<long>();

	public DataTableIdMap(
			string name,
			IDataTableIdGenerator idGenerator,
			IDictionary<TKey, long>? idMap = null) {
		Name = name ?? throw new ArgumentNullException(nameof(name));
		this.idGenerator = idGenerator ?? throw new ArgumentNullException(nameof(idGenerator));
		// A dictionary passed in is used directly, so GetOrAdd writes new ids into the caller's
		// dictionary.
		this.idMap = idMap ?? new Dictionary<TKey, long>();
	}

	public string Name { get; }

	public int Count => idMap.Count;

	public ICollection<TKey> Keys => idMap.Keys;

	public ICollection<long> Ids => idMap.Values;

	public long GetOrAdd(TKey key) {
		if (!TryGetId(key, out long id)) {
			id = idGenerator.NewId(Name);
			idMap[key] = id;
			newIdSet.Add(id);
		}
		return id;
	}

	public bool TryGetId(TKey key, out long id)
		=> idMap.TryGetValue(key, out id);

	/// <summary>
	/// True only for ids generated by this instance, not for ids supplied at construction.
	/// </summary>
	public bool IsNewId(long id) => newIdSet.Contains(id);
}
