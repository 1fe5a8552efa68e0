/*
 * Builds short wrench preset names of the form PREFIX-SUFFIX from a free-text name. The prefix is
 * the name reduced to allowed uppercase characters and cut to seven. The suffix is four base-36
 * digits taken from a SHA-256 hash of the trimmed, uppercased name, so names sharing a prefix
 * still tend to differ while the result fits MaxLength.
 */
using System.Security.Cryptography;
using System.Text;

namespace LordaLin.Imms.Utilities;

public static class SnapOnWrenchPresetName
{
    public const int MaxLength = 12;
    public const int PrefixMaxLength = 7;
    public const int HashSuffixLength = 4;
    public const string EmptyPrefixFallback = "TERM";

    private const string AllowedCharacters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789 #_%'()+,-.";
    private const string Base36Alphabet = "0123456789ABCDEFGHIJKLMNOPQRSTUVWXYZ";
    private const ulong Base36Modulus = 1679616UL;

    /// <summary>
    /// Uppercasing first lets lowercase letters pass the filter; other characters are dropped
    /// rather than replaced, and leading or inner spaces are kept. Null or whitespace-only input
    /// returns an empty string.
    /// </summary>
    public static string Sanitize(string name)
    {
        if (string.IsNullOrWhiteSpace(name))
        {
            return string.Empty;
        }

        var upper = name.ToUpperInvariant();
        var sanitized = new StringBuilder(Math.Min(upper.Length, MaxLength));
        foreach (var c in upper)
        {
            if (AllowedCharacters.Contains(c, StringComparison.Ordinal))
            {
                sanitized.Append(c);
                if (sanitized.Length >= MaxLength)
                {
                    break;
                }
            }
        }

        return sanitized.ToString();
    }

    /// <summary>
    /// Example: "Torque spec 12" sanitizes to "TORQUE SPEC " and its prefix is "TORQUE ", giving
    /// "TORQUE -" followed by the suffix. A name with no allowed characters uses the fallback
    /// prefix.
    /// </summary>
    public static string Build(string resolveName)
    {
        var suffix = BuildHashSuffix(resolveName);
        var prefixSource = Sanitize(resolveName ?? string.Empty);
        var prefix = string.IsNullOrEmpty(prefixSource)
            ? EmptyPrefixFallback
            : prefixSource.Length <= PrefixMaxLength
                ? prefixSource
                : prefixSource[..PrefixMaxLength];

        return $"{prefix}-{suffix}";
    }

    public static string BuildHashSuffix(string resolveName)
    {
        var normalized = NormalizeForHash(resolveName);
        var hash = SHA256.HashData(Encoding.UTF8.GetBytes(normalized));
        // The first eight hash bytes are read big-endian into one 64-bit value before it is
        // reduced.
        var value = (ulong)hash[0] << 56
            | (ulong)hash[1] << 48
            | (ulong)hash[2] << 40
            | (ulong)hash[3] << 32
            | (ulong)hash[4] << 24
            | (ulong)hash[5] << 16
            | (ulong)hash[6] << 8
            | hash[7];
        return EncodeBase36Fixed(value % Base36Modulus, HashSuffixLength);
    }

    /// <summary>
    /// Hashing ignores case and surrounding whitespace and unifies Unicode composition, so such
    /// variants get the same suffix; a null name hashes like an empty one.
    /// </summary>
    private static string NormalizeForHash(string resolveName)
    {
        return (resolveName ?? string.Empty).Normalize(NormalizationForm.FormC).Trim().ToUpperInvariant();
    }

    /// <summary>
    /// Fills digits from the right and always writes exactly width characters: small values are
    /// left-padded with '0', and digits beyond the width are dropped.
    /// </summary>
    private static string EncodeBase36Fixed(ulong value, int width)
    {
        Span<char> chars = stackalloc char[width];
        for (var i = width - 1; i >= 0; i--)
        {
            chars[i] = Base36Alphabet[(int)(value % 36UL)];
            value /= 36UL;
        }

        return new string(chars);
    }
}
