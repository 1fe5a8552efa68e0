/*
 * Keyed stores for imported client models, made only through the factory methods, which choose one
 * of three strategies. KeyMap keys models by their numeric Id. CustomKeyMap keys them by a
 * DataModelKey built from an Id and a custom value, and merges entries whose keys overlap.
 * CompositeKeyMap keys them by tuples and also keeps a reverse index from model to key. All three
 * store models in ModelById, keep optional per-key state, and let a reference-only model fill an
 * empty slot without replacing a stored model.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Data.Import;

using IdKey = Int64;

public static class DataModelMap {
	public static IDataModelMap<IdKey, Client.IModelId> NewKeyMap(
			string                               name) {
		return new KeyMap(name);
	}

	public static IDataModelMap<IdKey, Client.IModelId> NewKeyMap(
			string                               name,
			int                                  capacity) {
		return new KeyMap(name, capacity);
	}

	public static IDataModelMap<DataModelKey, Client.IModelId> NewCustomKeyMap(
			string                               name,
			Func<Client.IModelId, object?>       keyFn) {
		return new CustomKeyMap(name, keyFn);
	}

	public static IDataModelMap<DataModelKey, Client.IModelId> NewCustomKeyMap(
			string                               name,
			Func<Client.IModelId, object?>       keyFn,
			int                                  capacity) {
		return new CustomKeyMap(name, keyFn, capacity: capacity);
	}

	public static IDataModelMap<ITuple, Client.IClassCode> NewCompositeKeyMap(
			string                               name) {
		return new CompositeKeyMap(name);
	}

	public static IDataModelMap<ITuple, Client.IClassCode> NewCompositeKeyMap(
			string                               name,
			int                                  capacity) {
		return new CompositeKeyMap(name, capacity);
	}

	private abstract class BaseMap<TKey, TValue>
			(string                             name,
			 IEqualityComparer<TKey>?           comparer = null,
			 int                                capacity = 0)
		:IDataModelMap<TKey, TValue>
		where TKey : notnull
		where TValue : Client.IClassCode {
		/// <summary>
		/// A capacity of zero or less keeps the dictionary's default size.
		/// </summary>
		protected readonly IDictionary<TKey, TValue> ModelById
				= capacity > 0 ? new Dictionary<TKey, TValue>(capacity, comparer) : new Dictionary<TKey, TValue>(comparer);

		/// <summary>
		/// Created on the first non-null state, so a map that never gets state carries no state
		/// dictionary.
		/// </summary>
		protected IDictionary<TKey, object>? StateById;

		public string Name { get; } = name ?? throw new ArgumentNullException(nameof(name));

		public abstract bool Add(TKey key, TValue value);

		public int Count => ModelById.Count;

		public ICollection<TKey> Keys => ModelById.Keys;

		public bool TryGetValue(TKey key, out TValue value) => ModelById.TryGetValue(key, out value);

		public abstract bool TryGetKey(TValue value, out TKey key);

		/// <summary>
		/// A null state is ignored and does not remove a state stored earlier for the key.
		/// </summary>
		public virtual void SetState(TKey key, object? state) {
			if (state == null) {
				return;
			}
			if (StateById == null) {
				StateById = new Dictionary<TKey, object>();
			}
			StateById[key] = state;
		}

		public virtual bool TryGetState(TKey key, out object? state) {
			if (StateById != null) {
				return StateById.TryGetValue(key, out state);
			}
			state = null;
			return false;
		}

		public IEnumerator<TValue> GetEnumerator()
			=> ModelById.Values.GetEnumerator();

		IEnumerator IEnumerable.GetEnumerator()
			=> GetEnumerator();
	}

	private sealed class KeyMap
			(string                             name,
			int                                 capacity = 0)
		:BaseMap<IdKey, Client.IModelId>(name, capacity: capacity) {

		public override bool Add(IdKey key, Client.IModelId value) {
			// A reference-only model never replaces an entry that is already there and then
			// reports false. Any other model overwrites the slot, even a full model stored
			// earlier.
			if (value.ReferenceOnly && ModelById.ContainsKey(key)) {
				return false;
			}
			ModelById[key] = value;
			return true;
		}

		/// <summary>
		/// Only value.Id is checked, so any model with a stored Id matches, whether or not it is
		/// the stored instance.
		/// </summary>
		public override bool TryGetKey(Client.IModelId value, out long key) {
			if (ModelById.ContainsKey(value.Id)) {
				key = value.Id;
				return true;
			}
			key = 0;
			return false;
		}
	}

	private sealed class CustomKeyMap
			(string                             name,
			Func<Client.IModelId, object?>      keyFn,
			IEqualityComparer<DataModelKey>?    comparer = null,
			int                                 capacity = 0)
		:BaseMap<DataModelKey, Client.IModelId>(name, comparer, capacity) {

		private readonly Func<Client.IModelId, object?> keyFn = keyFn ?? throw new ArgumentNullException(nameof(keyFn));

		/// <summary>
		/// A match may come from an exact key or from the Id part or custom part alone. The merged
		/// entry then goes under the key the two combine into.
		/// </summary>
		public override bool Add(DataModelKey key, Client.IModelId value) {
			if (TryGetKeyValue(ModelById, key, out var found)) {
				// Nothing changes only when the stored key already includes the new one and the
				// new model is reference-only.
				if (found.Key.Includes(key) && value.ReferenceOnly) {
					return false;
				}
				// The old entry is removed and re-added under the combined key. A reference-only
				// model keeps the stored model, while a full model replaces it.
				ReplaceKeyValue(ModelById, found.Key, KeyValuePair.Create(
						found.Key.CombineWith(key), value.ReferenceOnly ? found.Value : value));
				return true;
			}
			ModelById[key] = value;
			return true;
		}

		public override bool TryGetKey(Client.IModelId value, out DataModelKey key) {
			if (TryGetKeyValue(ModelById, GetKey(value), out var found)) {
				key = found.Key;
				return true;
			}
			key = default;
			return false;
		}

		/// <summary>
		/// State follows the same merging as models, so state added under a partial key moves to
		/// the combined key.
		/// </summary>
		public override void SetState(DataModelKey key, object? state) {
			if (state == null) {
				return;
			}
			if (StateById != null && TryGetKeyValue(StateById, key, out var found)) {
				ReplaceKeyValue(StateById, found.Key, KeyValuePair.Create(found.Key.CombineWith(key), state));
				return;
			}
			base.SetState(key, state);
		}

		public override bool TryGetState(DataModelKey key, out object? state) {
			if (StateById != null && TryGetKeyValue(StateById, key, out var found)) {
				state = found.Value;
				return true;
			}
			state = null;
			return false;
		}

		private DataModelKey GetKey(Client.IModelId value)
			=> new DataModelKey(value.Id, keyFn(value));

		private static bool TryGetKeyValue<TValue>(IDictionary<DataModelKey, TValue> dictionary, DataModelKey key,
				out KeyValuePair<DataModelKey, TValue> keyValue) {
			if (TryGetKeyValueExact(dictionary, key, out keyValue)) {
				return true;
			}
			// Partial lookups are tried only for a key that has both parts: first the Id alone,
			// then the custom value alone.
			if (key.HasId && key.HasKey) {
				if (TryGetKeyValueExact(dictionary, new DataModelKey(key.Id), out keyValue)) {
					return true;
				}
				if (TryGetKeyValueExact(dictionary, new DataModelKey(key: key.Key), out keyValue)) {
					return true;
				}
			}
			keyValue = default;
			return false;
		}

		private static bool TryGetKeyValueExact<TValue>(IDictionary<DataModelKey, TValue> dictionary, DataModelKey key,
				out KeyValuePair<DataModelKey, TValue> keyValue) {
			if (dictionary.TryGetValue(key, out var value)) {
				keyValue = KeyValuePair.Create(key, value);
				return true;
			}
			keyValue = default;
			return false;
		}

		private static void ReplaceKeyValue<TValue>(IDictionary<DataModelKey, TValue> dictionary, DataModelKey key,
				KeyValuePair<DataModelKey, TValue> keyValue) {
			dictionary.Remove(key);
			dictionary[keyValue.Key] = keyValue.Value;
		}
	}

	private abstract class CustomMap<TKey>
			:BaseMap<TKey, Client.IClassCode>
			where TKey : notnull {
		private readonly IDictionary<Client.IClassCode, TKey> idByModel;

		protected CustomMap(
				string name,
				IEqualityComparer<TKey>? comparer = null)
				:base(name, comparer) {
			idByModel = new Dictionary<Client.IClassCode, TKey>();
		}

		protected CustomMap(
				string name,
				int capacity,
				IEqualityComparer<TKey>? comparer = null)
				:base(name, comparer, capacity) {
			idByModel = new Dictionary<Client.IClassCode, TKey>(capacity);
		}

		public override bool Add(TKey key, Client.IClassCode value) {
			// A reference-only model with an existing key leaves the stored model in place, but is
			// still recorded in idByModel below. That is why Add always returns true.
			if (value is not Client.IModelId id || id.ReferenceOnly == false || ModelById.ContainsKey(key) == false) {
				ModelById[key] = value;
			}
			idByModel[value] = key;
			return true;
		}

		/// <summary>
		/// Looks the value up in the reverse index, so it finds the key of any model ever passed to
		/// Add, even one that did not replace the stored model.
		/// </summary>
		public override bool TryGetKey(Client.IClassCode value, out TKey key)
			=> idByModel.TryGetValue(value, out key);
	}

	/// <summary>
	/// No comparer is passed, so tuple keys use default equality.
	/// </summary>
	private sealed class CompositeKeyMap
			(string name, int capacity = 0)
		:CustomMap<ITuple>(name, capacity) {
	}
}
