/*
 * Holds the named model maps of one import and creates each on first request. A later request by
 * the same name returns the existing map. Requests must use the same kind of map as the first one,
 * since the stored map is cast to the requested interface.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Data.Import;

internal sealed class DataModelMapSet: IDataModelMapSet {
	private const int DefaultInitialCapacity = 100;

	private readonly IDictionary<string, IDataModelMap> items = new Dictionary<string, IDataModelMap>();

	public ICollection<string> Keys => items.Keys;

	public int Count => items.Count;

	public IDataModelMap this[string name] => items[name];

	public IDataModelMap<long, Client.IModelId> KeyMap(
			string                              name,
			int?                                capacity = null) {
		// A map of another kind under this name makes the cast throw InvalidCastException, and the
		// capacity argument is then ignored.
		if (items.TryGetValue(name, out var found)) {
			return (IDataModelMap<long, Client.IModelId>)found;
		}
		// Capacity never drops below 100. A request of 50 becomes 100 and uses the constructor
		// without a capacity, while 500 passes 500 through.
		var myCapacity = Math.Max(DefaultInitialCapacity, capacity ?? DefaultInitialCapacity);
		var set = myCapacity > DefaultInitialCapacity
					? DataModelMap.NewKeyMap(name, myCapacity)
					: DataModelMap.NewKeyMap(name);
		items[name] = set;
		return set;
	}

	public IDataModelMap<DataModelKey, Client.IModelId> CustomKeyMap(
			string                              name,
			Func<Client.IModelId, object?>?     keyFn = null,
			int?                                capacity = null) {
		if (items.TryGetValue(name, out var found)) {
			return (IDataModelMap<DataModelKey, Client.IModelId>)found;
		}
		var myCapacity = Math.Max(DefaultInitialCapacity, capacity ?? DefaultInitialCapacity);
		// A null keyFn reaches the CustomKeyMap constructor, which throws ArgumentNullException.
		var set = myCapacity > DefaultInitialCapacity
					? DataModelMap.NewCustomKeyMap(name, keyFn!, myCapacity)
					: DataModelMap.NewCustomKeyMap(name, keyFn!);
		items[name] = set;
		return set;
	}

	public IDataModelMap<ITuple, Client.IClassCode> CompositeKeyMap(
			string                              name,
			int?                                capacity = null) {
		if (items.TryGetValue(name, out var found)) {
			return (IDataModelMap<ITuple, Client.IClassCode>)found;
		}
		var myCapacity = Math.Max(DefaultInitialCapacity, capacity ?? DefaultInitialCapacity);
		var set = myCapacity > DefaultInitialCapacity
					? DataModelMap.NewCompositeKeyMap(name, myCapacity)
					: DataModelMap.NewCompositeKeyMap(name);
		items[name] = set;
		return set;
	}

	/// <summary>
	/// Returns 0 for a name that was never requested instead of throwing like the indexer.
	/// </summary>
	public int CountOf(string name)
		=> items.TryGetValue(name, out var found) ? found.Count : 0;

	public IEnumerator<IDataModelMap> GetEnumerator()
		=> items.Values.GetEnumerator();

	IEnumerator IEnumerable.GetEnumerator()
		=> GetEnumerator();
}
