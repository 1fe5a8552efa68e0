using System.ComponentModel.DataAnnotations;
using System.Text;
using System.Text.RegularExpressions;

namespace LordaLin.Imms.Utilities;

public static class StringExtensions
{
	/// <summary>
	/// Allows digits, +, (, ), #, dot, whitespace, slash, and the characters e, x, t and hyphen, in
	/// any order. The empty string fails.
	/// </summary>
	static readonly Regex PhoneRegex = new Regex(@"^[0-9+\(\)#\.\s\/ext-]+$", RegexOptions.Compiled);
	static readonly EmailAddressAttribute EmailValidator = new ();

	public static string? NotEmptyOrNull(this string? @string) => string.IsNullOrEmpty(@string) ? null : @string;

	/// <summary>The strings joined with the separator between them (string.Join).</summary>
	public static string Join(this IEnumerable<string> values, string separator) => string.Join(separator, values);

	public static bool IsValidUriString(this string @string)
	{
		// Scheme handling is left to TryPrependUrlScheme; only absolute http and https URIs pass.
		@string = BrowserUtils.TryPrependUrlScheme(@string);
		return Uri.TryCreate(@string, UriKind.Absolute, out var uriResult) && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);
	}

	public static bool IsValidPhoneString(this string @string) => PhoneRegex.IsMatch(@string);

	/// <summary>
	/// uses .NET's EmailAddressAttribute to validate email format
	/// </summary>
	public static bool IsValidEmailString(this string @string) => EmailValidator.IsValid(@string);

	/// <summary>
	/// Returns the display name for a signature
	/// if the URI has a ".png" extension it will return the file name without the extension
	/// </summary>
	public static string GetSignatureName(this string @string)
	{
		if (string.IsNullOrEmpty(@string))
			return @string;

		var extension = Path.GetExtension(@string);
		if (!string.Equals(extension, ".png", StringComparison.OrdinalIgnoreCase))
			return @string;

		return Path.GetFileNameWithoutExtension(@string);
	}

	/// <summary>
	/// Shortens a string so the final (visible) result length is ≤ <paramref name="maxChars"/>.
	/// When truncation is needed, the last 3 visible characters are "..." (ellipsis).
	/// </summary>
	public static string TruncateWithEllipsis(this string @string, int maxChars)
	{
		if (maxChars <= 0)
			return string.Empty;
		if (@string.Length <= maxChars)
			return @string;
		// There is no room for text plus "...", so the string is just cut: "abcdef" with 2 gives
		// "ab".
		if (maxChars <= 3)
			return @string[..maxChars];

		// Example: "abcdefgh" with 6 gives "abc...", which is 6 characters long.
		int truncateIndex = maxChars - 3;

		var sb = new StringBuilder(@string, 0, truncateIndex, maxChars);
		sb.Append("...");
		return sb.ToString();
	}

	/// <summary>
	/// Removes all trailing digits from the given string.
	/// </summary>
	/// <param name="string">The string to process.</param>
	/// <returns>A string equal to <paramref name="string"/> but with any trailing digits removed.</returns>
	public static string RemoveDigitSuffix(this string @string)
	{
		if (string.IsNullOrEmpty(@string))
			return @string;

		int end = @string.Length - 1;
		// char.IsDigit accepts any Unicode decimal digit. Example: "abc123" gives "abc", and "123"
		// gives "".
		while (end >= 0 && char.IsDigit(@string[end]))
			end--;

		return end == @string.Length - 1
			? @string
			: @string[..(end + 1)];
	}

	/// <summary>The title with " *" appended when the field is required.</summary>
	public static string RequiredString(this string title, bool isRequired) => isRequired ? title + " *" : title;
}
