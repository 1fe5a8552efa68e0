/*
 * Compares values structurally through StructuralComparisons, with byte arrays compared and hashed
 * by content through span SequenceEqual and HashCode.AddBytes. A byte array never equals an array
 * of another element type. The non-generic Equals requires both objects to be T unless they are
 * the same reference or both null; hashing non-T objects falls back to StructuralComparisons.
 */
using System.Collections;

namespace LordaLin.Imms.Utilities;

public sealed class StructuralEqualityComparer<T> : IEqualityComparer, IEqualityComparer<T>
{
	StructuralEqualityComparer()
	{
	}

	public static StructuralEqualityComparer<T> Default { get; } = new();

	bool IEqualityComparer.Equals(object? x, object? y)
	{
		if (x == y)
			return true;

		return x is T typedX && y is T typedY && Equals(typedX, typedY);
	}

	int IEqualityComparer.GetHashCode(object obj)
	{
		if (obj is T typedObj)
			return GetHashCode(typedObj);

		return StructuralComparisons.StructuralEqualityComparer.GetHashCode(obj);
	}

	public bool Equals(T? x, T? y)
	{
		if (x is byte[] xBytes && y is byte[] yBytes)
			return ((ReadOnlySpan<byte>)xBytes).SequenceEqual(yBytes);

		if (IsMixedByteArrayComparison(x, y))
			return false;

		return StructuralComparisons.StructuralEqualityComparer.Equals(x, y);
	}

	public int GetHashCode(T obj)
	{
		if (obj is not byte[] bytes)
			return StructuralComparisons.StructuralEqualityComparer.GetHashCode(obj!);

		var hash = new HashCode();
		hash.AddBytes(bytes);
		return hash.ToHashCode();
	}

	static bool IsMixedByteArrayComparison(T? x, T? y) =>
		x is Array && y is Array && (x is byte[] && y is not byte[] || y is byte[] && x is not byte[]);
}
