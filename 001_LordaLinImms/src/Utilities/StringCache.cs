using System.Collections.Concurrent;
using System.Runtime.CompilerServices;
using System.Threading;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Static string cache for deduplicating commonly used strings to reduce memory usage
/// and improve GC performance. Especially important for frequently used strings like
/// category descriptions, status codes, etc.
/// </summary>
public static class StringCache
{
	private static readonly ConcurrentDictionary<string, string> Cache = new();
	private static long hits;
	private static long misses;

	/// <summary>
	/// Intern a string value, returning a cached instance if available.
	/// Thread-safe for concurrent access.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static string? Intern(string? value)
	{
		if (value == null) return null;
		// Only the empty string reaches here, so empty strings are never cached.
		if (string.IsNullOrEmpty(value)) return string.Empty;

		// The first caller's instance becomes the shared one; getting the input back by reference
		// counts as a miss.
		var result = Cache.GetOrAdd(value, v => v);

		if (ReferenceEquals(result, value))
		{
			Interlocked.Increment(ref misses);
			return result;
		}

		Interlocked.Increment(ref hits);
		return result;
	}

	/// <summary>
	/// Intern a string value only if it's below a certain length threshold.
	/// Very long strings are unlikely to be duplicated.
	/// </summary>
	[MethodImpl(MethodImplOptions.AggressiveInlining)]
	public static string? InternIfShort(string? value, int maxLength = 100)
	{
		if (value == null) return null;
		if (value.Length == 0) return string.Empty;
		// With the default limit, a 101-character string is returned uncached.
		if (value.Length > maxLength) return value;
		return Intern(value);
	}

	/// <summary>
	/// Get statistics about string cache usage.
	/// </summary>
	public static (int CachedCount, long Hits, long Misses, double HitRatio) GetStats()
	{
		// The counts are snapshots; concurrent Intern calls can change them between these reads.
		var total = hits + misses;
		var hitRatio = total > 0 ? (double)hits / total : 0;
		return (Cache.Count, hits, misses, hitRatio);
	}

	/// <summary>
	/// Clear all cached strings. Use sparingly - typically only in testing or shutdown scenarios.
	/// </summary>
	public static void Clear()
	{
		Cache.Clear();
		hits = 0;
		misses = 0;
	}

	/// <summary>
	/// Get approximate memory usage of cached strings in bytes.
	/// </summary>
	public static long GetApproximateMemoryUsage()
	{
		long total = 0;
		foreach (var kvp in Cache)
		{
			// String overhead: object header (8) + length (4) + offset (4) = ~24 bytes
			// Plus 2 bytes per character for UTF-16
			total += 24 + kvp.Value.Length * 2;
		}
		return total;
	}
}
