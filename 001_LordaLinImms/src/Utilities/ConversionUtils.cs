#nullable enable

using System;

namespace LordaLin.Imms.Utilities;

public static class ConversionUtils
{
    public static string CompletionPercentage(this double totalCount, double completeCount)
    {
        // Written as a negation so that NaN and zero or negative totals all yield "0%".
        if (!(totalCount > 0))
        {
            return "0%";
        }

        // Math.Round uses banker's rounding, e.g. 1 of 8 gives 12.5, which rounds to "12%".
        var value = Math.Round(completeCount / totalCount * 100) + "%";

        // 100% can be displayed when the whole step has not been completed due to off by one or other errors
        // if the value is 100% make sure its really either 100 or 99
        if (value == "100%" && Math.Abs(completeCount - totalCount) > 0.0001)
        {
            return "99%";
        }

        return value;
    }

    public static string BytesToString(double bytes)
    {
        string[] sizes = ["B", "KB", "MB", "GB", "TB"];

        int order = 0;

        // Stops at TB, so larger values stay in TB. For example, 1536 gives "1.5 KB".
        while (bytes >= 1024 && order < sizes.Length - 1)
        {
            order++;
            bytes /= 1024;
        }

        return $"{bytes:0.##} {sizes[order]}";
    }

    /// <summary>The byte count as a readable size, e.g. 1536 gives "1.5 KB".</summary>
    public static string GetFileSize(this long bytes) => BytesToString(bytes);

    /// <summary>A stored RGB colour as an opaque ARGB colour.</summary>
    public static int ToArgbColor(this int rgbColor) => unchecked((int)0xFF000000) | rgbColor;

    /// <summary>The colour with its alpha channel set from an opacity between 0 and 1.</summary>
    public static int SetArgbAlphaChannel(this int argbColor, double opacity)
    {
        var alpha = (int)Math.Round(Math.Clamp(opacity, 0, 1) * 255);
        return (argbColor & 0x00FFFFFF) | (alpha << 24);
    }

    public static HashSet<long> ToOneEntryHashSet(this long value) => [value];
}
