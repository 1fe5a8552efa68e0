/*
 * Compares objects by identity only, ignoring any overridden Equals or GetHashCode, and hashes
 * with RuntimeHelpers.GetHashCode. The private constructor means the single shared Default
 * instance is the only one.
 */
using System.Collections;
using System.Runtime.CompilerServices;

namespace LordaLin.Imms.Utilities;

public sealed class ReferenceEqualityComparer<T> : IEqualityComparer, IEqualityComparer<T> where T : class
{
    public static ReferenceEqualityComparer<T> Default { get; } = new();

    private ReferenceEqualityComparer()
    {
    }

    bool IEqualityComparer.Equals(object? x, object? y) => ReferenceEquals(x, y);

    bool IEqualityComparer<T>.Equals(T? x, T? y) => ReferenceEquals(x, y);

    int IEqualityComparer.GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);

    int IEqualityComparer<T>.GetHashCode(T obj) => RuntimeHelpers.GetHashCode(obj);
}
