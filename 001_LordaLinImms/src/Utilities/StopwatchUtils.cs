using System.Diagnostics;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Timestamps must come from Stopwatch.GetTimestamp; other tick values give wrong durations.
/// </summary>
public static class StopwatchUtils
{
	/// <summary>
	/// Equivalent to <see cref="Stopwatch.GetElapsedTime(long)"/>. This wrapper method is required because "Imms.Core" 
	/// can't reference the "Stopwatch" API directly, as this breaks "DataLoaderUITests".
	/// </summary>
	public static TimeSpan GetElapsedTime(this long startTimestamp) => Stopwatch.GetElapsedTime(startTimestamp);

	/// <summary>
	/// Equivalent to <see cref="Stopwatch.GetElapsedTime(long, long)"/>. This wrapper method is required because 
	/// "Imms.Core" can't reference the "Stopwatch" API directly, as this breaks "DataLoaderUITests".
	/// </summary>
	public static TimeSpan GetElapsedTime(long startTimestamp, long endTimestamp) => Stopwatch.GetElapsedTime(startTimestamp, endTimestamp);
}
