/*
 * Collects query parameters in insertion order in a shared KeyValueArgs list, lets callers
 * enumerate them, and renders them as a URL query string with each key and value percent-escaped.
 */
using System.Text;

namespace LordaLin.Imms.Client;

internal sealed partial class KeyValueArgs
{
    public IList<KeyValuePair<string, string>> List { get; } = new List<KeyValuePair<string, string>>();
}

internal sealed class HttpQueryBuilder : IEnumerable<KeyValuePair<string, string>>
{
    private readonly KeyValueArgs args = new KeyValueArgs();

    /// <summary>
    /// Add a key-value pair to the generated query.
    /// </summary>
    /// <param name="key">Parameter name.</param>
    /// <param name="value">Parameter value.</param>
    /// <returns></returns>
    public HttpQueryBuilder Add<T>(string key, T value)
    {
        args.Add(key, value);
        // Returning this lets Add calls be chained.
        return this;
    }

    public IEnumerator<KeyValuePair<string, string>> GetEnumerator() => args.List.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    /// <summary>
    /// Generate just the query string.
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
        // An empty builder yields an empty string, not a lone "?", so callers can append the
        // result without first checking for parameters.
        if (args.List.Count == 0)
            return string.Empty;

        var sb = new StringBuilder();
        sb.Append('?');

        for (int i = 0; i < args.List.Count; ++i)
        {
            // Separators go only between pairs, so pairs ("a","x y") and ("b","1") render as
            // "?a=x%20y&b=1".
            if (i > 0)
                sb.Append('&');

            sb
                .Append(Uri.EscapeDataString(args.List[i].Key))
                .Append('=')
                .Append(Uri.EscapeDataString(args.List[i].Value));
        }

        return sb.ToString();
    }
}
