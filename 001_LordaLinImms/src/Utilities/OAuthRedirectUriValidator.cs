/*
 * Validates OAuth callback URIs against three fixed endpoints: two login callbacks and one
 * remote-drawing callback. HasExpectedEndpoint compares scheme, host, port and path, and rejects
 * user info. IsValid adds rules on the raw query, which TryParseQuery splits into name/value pairs
 * and TryDecode percent-decodes under strict UTF-8. IsSupportedCallback checks only the endpoint,
 * and IsValidSupportedCallback checks the full receipt. IsReservedCallbackNamespace flags any URI
 * under the reserved scheme and host prefixes, whether valid or not.
 */
using System.Text;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Pure ZenviVan OAuth callback receipt validation.
/// This is deliberately independent of the browser implementations so every
/// platform path consumes the same closed shape and endpoint invariant.
/// </summary>
public static class OAuthRedirectUriValidator
{
    /// <summary>
    /// Emits no byte-order mark and throws on invalid bytes or unpaired surrogates instead of
    /// substituting them; TryDecode turns either exception into a false result.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);
    private static readonly Uri IosLoginCallback = new("zenvivan://oauth2redirect");
    private static readonly Uri AndroidLoginCallback = new("com.lordalin.mobile.zenvivan:/oauth2redirect");
    private static readonly Uri RemoteDrawingCallback = new("zenvivan://remote-drawing");

    /// <summary>
    /// Whether <paramref name="callback"/> claims an ZenviVan OAuth host. Unlike
    /// <see cref="IsValidSupportedCallback"/>, this recognizes invalid callbacks in the
    /// reserved namespace so transport code can reject spoofed requests.
    /// </summary>
    public static bool IsReservedCallbackNamespace(Uri? callback)
    {
        // Checks only the scheme and a host prefix, so a bad path, query or receipt under a
        // reserved host still counts; the second login callback uses another scheme and so never
        // matches here.
        return callback is not null
            && callback.IsAbsoluteUri
            && string.Equals(callback.Scheme, "zenvivan", StringComparison.OrdinalIgnoreCase)
            && (IsReservedHost(callback.IdnHost, IosLoginCallback.IdnHost)
                || IsReservedHost(callback.IdnHost, RemoteDrawingCallback.IdnHost));
    }

    /// <summary>
    /// Checks a supported endpoint without considering query data.
    /// </summary>
    public static bool IsSupportedCallback(Uri? callback)
    {
        return callback is not null
            && (HasExpectedEndpoint(callback, IosLoginCallback)
                || HasExpectedEndpoint(callback, AndroidLoginCallback)
                || HasExpectedEndpoint(callback, RemoteDrawingCallback));
    }

    /// <summary>
    /// Full receipt validation for a supported shape. Platform transports still perform
    /// their own invocation-specific callback checks; this method never permits an
    /// provider-error fallthrough because exactly one of <c>code</c> and <c>error</c>
    /// must be present.
    /// </summary>
    public static bool IsValidSupportedCallback(Uri? callback)
    {
        return callback is not null
            && (IsValid(callback, IosLoginCallback)
                || IsValid(callback, AndroidLoginCallback)
                || IsValid(callback, RemoteDrawingCallback));
    }

    /// <summary>
    /// Requires a matching endpoint, no fragment, a parseable query, a non-blank state, and exactly
    /// one of a non-blank code or error: ?state=s&amp;code=c passes, while
    /// ?state=s&amp;code=c&amp;error=e and ?state=s both fail.
    /// </summary>
    public static bool IsValid(Uri? callback, Uri? expectedCallback)
    {
        if (callback is null || expectedCallback is null)
        {
            return false;
        }

        if (!HasExpectedEndpoint(callback, expectedCallback))
        {
            return false;
        }

        if (!string.IsNullOrEmpty(callback.Fragment))
        {
            return false;
        }

        return TryParseQuery(callback, out var parameters)
            && HasSingleNonEmptyValue(parameters, "state")
            && HasSingleNonEmptyValue(parameters, "code") != HasSingleNonEmptyValue(parameters, "error");
    }

    /// <summary>
    /// Query and fragment are not compared; scheme and host compare case-insensitively, the path
    /// case-sensitively, and user info on either URI fails the match.
    /// </summary>
    public static bool HasExpectedEndpoint(Uri? callback, Uri? expectedCallback)
    {
        return callback is not null
            && expectedCallback is not null
            && callback.IsAbsoluteUri
            && expectedCallback.IsAbsoluteUri
            && string.IsNullOrEmpty(callback.UserInfo)
            && string.IsNullOrEmpty(expectedCallback.UserInfo)
            && string.Equals(callback.Scheme, expectedCallback.Scheme, StringComparison.OrdinalIgnoreCase)
            && string.Equals(callback.IdnHost, expectedCallback.IdnHost, StringComparison.OrdinalIgnoreCase)
            && callback.Port == expectedCallback.Port
            && string.Equals(callback.AbsolutePath, expectedCallback.AbsolutePath, StringComparison.Ordinal);
    }

    private static bool TryParseQuery(Uri callback, out Dictionary<string, string> parameters)
    {
        // Ordinal keys keep 'State' and 'state' distinct, so only the exact lower-case names
        // satisfy IsValid.
        parameters = new Dictionary<string, string>(StringComparer.Ordinal);

        // Parse the raw query here. Uri.Query is already percent-decoded, which is
        // weaker than this closed grammar.
        var original = callback.OriginalString;
        // The first '?' in the original text starts the query; with no query, or an empty one,
        // parsing succeeds with no parameters and IsValid then fails on the missing state.
        var queryStart = original.IndexOf('?');

        if (queryStart < 0)
        {
            return true;
        }

        var fragmentStart = original.IndexOf('#', queryStart + 1);
        var query = fragmentStart < 0
            ? original[(queryStart + 1)..]
            : original[(queryStart + 1)..fragmentStart];

        if (query.Length == 0)
        {
            return true;
        }

        // Each '&'-separated pair must decode cleanly, have a non-empty name and not repeat a
        // name: 'state=a&state=b' fails on the second TryAdd.
        foreach (var pair in query.Split('&'))
        {
            // A valid receipt never has an empty parameter, so "&&", leading/trailing "&",
            // or "a&" are rejected.
            if (pair.Length == 0)
            {
                return false;
            }

            var separator = pair.IndexOf('=');
            // A pair without '=' becomes a name with an empty value, which HasSingleNonEmptyValue
            // treats as absent; only the first '=' splits, so 'a=b=c' gives the value 'b=c'.
            var rawName = separator < 0 ? pair : pair[..separator];
            var rawValue = separator < 0 ? string.Empty : pair[(separator + 1)..];

            if (!TryDecode(rawName, out var name)
                || !TryDecode(rawValue, out var value)
                || string.IsNullOrEmpty(name)
                || !parameters.TryAdd(name, value))
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Builds a byte list in which %XX becomes one byte, '+' a space, and runs of other characters
    /// their UTF-8 bytes, then decodes the whole list at once so that multi-byte escapes such as
    /// %C3%A9 join into one character.
    /// </summary>
    private static bool TryDecode(string value, out string decoded)
    {
        var bytes = new List<byte>(value.Length);

        try
        {
            for (var i = 0; i < value.Length; i++)
            {
                switch (value[i])
                {
                case '%':
                    // Needs two hex digits after the '%', so a truncated '%4' or a non-hex '%G1'
                    // fails.
                    if (i + 2 >= value.Length || !IsHexDigit(value[i + 1]) || !IsHexDigit(value[i + 2]))
                    {
                        decoded = null!;
                        return false;
                    }

                    // For %4f, 4 << 4 is 64 and OR 15 gives 79, the byte for 'O'; skipping two
                    // places plus the loop's own step moves past the escape.
                    bytes.Add((byte)((GetHexValue(value[i + 1]) << 4) | GetHexValue(value[i + 2])));
                    i += 2;
                    break;

                case '+':
                    bytes.Add((byte)' ');
                    break;

                default:
                    var start = i;

                    while (i < value.Length && value[i] is not '%' and not '+')
                    {
                        i++;
                    }

                    // An unpaired surrogate in the literal run throws EncoderFallbackException
                    // here.
                    bytes.AddRange(StrictUtf8.GetBytes(value[start..i]));
                    // Steps back one so that the for loop's increment lands on the '%' or '+' that
                    // ended the run.
                    i--;
                    break;
                }
            }

            // Byte sequences that are not valid UTF-8, such as a lone %FF, throw
            // DecoderFallbackException, which is caught below.
            decoded = StrictUtf8.GetString(bytes.ToArray());

            foreach (var codePoint in decoded)
            {
                // Decoded control characters, for example from %0A or %00, reject the whole value.
                if (char.IsControl(codePoint))
                {
                    decoded = null!;
                    return false;
                }
            }

            return true;
        }
        catch (EncoderFallbackException)
        {
            decoded = null!;
            return false;
        }
        catch (DecoderFallbackException)
        {
            decoded = null!;
            return false;
        }
    }

    private static bool IsHexDigit(char value)
    {
        return value is >= '0' and <= '9'
            or >= 'A' and <= 'F'
            or >= 'a' and <= 'f';
    }

    private static int GetHexValue(char value)
    {
        if (value <= '9')
        {
            return value - '0';
        }

        // Masking with 0xDF clears the lower-case bit, so 'f' and 'F' both give 'F' - 'A' + 10 =
        // 15; this is only reached after IsHexDigit has passed.
        return (value & 0xDF) - 'A' + 10;
    }

    private static bool IsReservedHost(string host, string callbackHost)
    {
        // A prefix match: a host that starts with the reserved host and has more characters after
        // it also counts as reserved.
        return host.StartsWith(callbackHost, StringComparison.OrdinalIgnoreCase);
    }

    private static bool HasSingleNonEmptyValue(IReadOnlyDictionary<string, string> parameters, string name)
    {
        // Whitespace-only values count as absent, so 'code=%20' does not satisfy the code rule.
        return parameters.TryGetValue(name, out var value) && !string.IsNullOrWhiteSpace(value);
    }
}
