/*
 * Identifies a model record by a numeric id, a key object, or both, where 0 and null mean the part
 * is absent. Equality and hashing both compare Key through the shared KeyComparer, so they agree
 * on which keys are equal.
 */
using System.Collections;
using System.Runtime.CompilerServices;
using LordaLin.Imms.Utilities;

namespace LordaLin.Imms.Data.Import;

public readonly struct DataModelKey : ITuple, IEquatable<DataModelKey>
{
    private static readonly IEqualityComparer KeyComparer = StructuralEqualityComparer<object?>.Default;

    public DataModelKey(long id = 0L, object? key = null)
    {
        Id = id;
        Key = key;
    }

    public long Id { get; }
    public object? Key { get; }

    public bool HasId => Id != 0L;
    public bool HasKey => Key is not null;

    int ITuple.Length => 2;

    object? ITuple.this[int index] => index switch
    {
        0 => Id,
        1 => Key,
        _ => throw new ArgumentOutOfRangeException(nameof(index), index.ToString()),
    };

    /// <summary>
    /// Parts set in the argument win, and absent ones are taken from this key: (5, null) combined
    /// with (0, "a") gives (5, "a").
    /// </summary>
    public DataModelKey CombineWith(DataModelKey key)
    {
        return this == key
            ? key
            : new DataModelKey(key.HasId ? key.Id : Id, key.HasKey ? key.Key : Key);
    }

    /// <summary>
    /// Yields this key first. Only when both parts are set does it also yield an id-only copy and a
    /// key-only copy, so (5, "a") also yields (5, null) and (0, "a").
    /// </summary>
    public IEnumerable<DataModelKey> Permutations()
    {
        DataModelKey key = this;
        yield return key;

        if (key.HasId && key.HasKey)
        {
            if (key.HasId)
            {
                yield return new DataModelKey(key.Id, null);
            }

            if (key.HasKey)
            {
                yield return new DataModelKey(0, key.Key);
            }
        }
    }

    /// <summary>
    /// True when every part set in the argument matches this key, so an empty argument (0, null) is
    /// included in any key.
    /// </summary>
    public bool Includes(DataModelKey key)
    {
        return (!key.HasId || key.Id == Id)
            && (!key.HasKey || KeyComparer.Equals(key.Key, Key));
    }

    public override string ToString() => $"Id: {Id}, Key: {Key}";

    public bool Equals(DataModelKey other) => Id == other.Id && KeyComparer.Equals(Key, other.Key);

    public override bool Equals(object? obj) => obj is DataModelKey other && Equals(other);

    public override int GetHashCode() => HashCode.Combine(Id, KeyComparer.GetHashCode(Key));

    public static bool operator ==(DataModelKey left, DataModelKey right) => left.Equals(right);

    public static bool operator !=(DataModelKey left, DataModelKey right) => !left.Equals(right);
}
