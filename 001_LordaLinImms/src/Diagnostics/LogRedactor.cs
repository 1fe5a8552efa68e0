/*
 * Removes credentials from log text while keeping its shape readable. RedactMessage applies seven
 * cached regex passes in a fixed order, from whole header lines down to generic key=value pairs.
 * RedactUri and RedactHeader send their text through that same chain, but a header whose name
 * looks sensitive is replaced whole. RedactDiagnosticContent blanks any non-empty content, and SQL
 * parameter summaries keep names and DbTypes but no values.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;

namespace LordaLin.Imms.Diagnostics
{
    public static partial class LogRedactor
    {
        internal const string Redacted = "[REDACTED]";

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;
        private const string SensitiveNamePattern = "(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_]?token|refresh[-_]?token|id[-_]?token|secret|client[-_]?secret|api[-_]?key|authorization[-_]?code|auth[-_]?code|oidc[a-z0-9_-]*(?:code|token))";
        private static readonly Regex HeaderRegex = HeaderLineRegex();
        private static readonly Regex JsonStringRegex = JsonStringValueRegex();
        private static readonly Regex JsonPrimitiveRegex = JsonPrimitiveValueRegex();
        private static readonly Regex KeyValueRegex = KeyValuePairRegex();
        private static readonly Regex QueryStringRegex = QueryStringValueRegex();
        private static readonly Regex AuthorizationKeyValueRegex = AuthorizationHeaderKeyValueRegex();
        private static readonly Regex BearerRegex = BearerTokenRegex();

        public static string RedactMessage(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Later passes see the output of earlier ones: "Authorization: Bearer abc" becomes
            // "Authorization: [REDACTED]" here, and the following passes only re-replace the
            // placeholder with itself.
            var redacted = HeaderRegex.Replace(value, "$1" + Redacted);
            redacted = JsonStringRegex.Replace(redacted, "$1\"" + Redacted + "\"");
            redacted = JsonPrimitiveRegex.Replace(redacted, "$1\"" + Redacted + "\"");
            // Besides names containing a sensitive word, a bare "code" parameter is redacted:
            // "?code=abc&state=1" becomes "?code=[REDACTED]&state=1".
            redacted = QueryStringRegex.Replace(redacted, "$1" + Redacted);
            // The authorization value runs to '&', ';' or line end, so "authorization=Basic a b"
            // loses the whole "Basic a b".
            redacted = AuthorizationKeyValueRegex.Replace(redacted, "$1" + Redacted);
            redacted = BearerRegex.Replace(redacted, "$1" + Redacted);
            // The generic pass stops an unquoted value at whitespace, so "password=p1 next"
            // becomes "password=[REDACTED] next".
            redacted = KeyValueRegex.Replace(redacted, "$1" + Redacted);
            return redacted;
        }

        /// <summary>
        /// Any non-empty content is replaced whole; null and empty strings come back unchanged.
        /// </summary>
        internal static string RedactDiagnosticContent(string value) => string.IsNullOrEmpty(value)
            ? value
            : Redacted;

        /// <summary>
        /// Host and path survive, and only sensitive query values inside the URI text are replaced.
        /// </summary>
        internal static string RedactUri(Uri uri) => uri == null ? null : RedactMessage(uri.ToString());

        internal static string RedactHeader(string name, IEnumerable<string> values)
        {
            // Null values join to an empty string; ["a","b"] joins to "a, b".
            var value = string.Join(", ", values ?? []);
            // The name match is unanchored, so any name containing a sensitive word, such as
            // "X-Csrf-Token", is redacted whole.
            return IsSensitiveName(name) ? Redacted : RedactMessage(value);
        }

        internal static string GetSqlParameterSummary(IEnumerable<IDataParameter> parameters)
        {
            // A parameter "@id" of DbType Int32 renders as "@id=[REDACTED] (Int32)"; null or empty
            // input gives "Parameters: none".
            var values = parameters?.Select(p => $"{p.ParameterName}={Redacted} ({p.DbType})").ToArray()
                         ?? [];
            return values.Length == 0 ? "Parameters: none" : "Parameters: " + string.Join(", ", values);
        }

        private static bool IsSensitiveName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            return SensitiveNameRegex().IsMatch(name);
        }

        [GeneratedRegex(@"(?im)^(\s*[A-Za-z0-9_-]*(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_]?token|refresh[-_]?token|id[-_]?token|secret|client[-_]?secret|api[-_]?key|authorization[-_]?code|auth[-_]?code|oidc[a-z0-9_-]*(?:code|token))[A-Za-z0-9_-]*\s*:\s*)([^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex HeaderLineRegex();

        [GeneratedRegex(@"(""(?:[^""\\]|\\.)*(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_]?token|refresh[-_]?token|id[-_]?token|secret|client[-_]?secret|api[-_]?key|authorization[-_]?code|auth[-_]?code|oidc[a-z0-9_-]*(?:code|token))(?:[^""\\]|\\.)*""\s*:\s*)""(?:[^""\\]|\\.)*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex JsonStringValueRegex();

        [GeneratedRegex(@"(""(?:[^""\\]|\\.)*(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_]?token|refresh[-_]?token|id[-_]?token|secret|client[-_]?secret|api[-_]?key|authorization[-_]?code|auth[-_]?code|oidc[a-z0-9_-]*(?:code|token))(?:[^""\\]|\\.)*""\s*:\s*)(-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?|true|false|null)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex JsonPrimitiveValueRegex();

        [GeneratedRegex(@"(\b[A-Za-z0-9_-]*(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_]?token|refresh[-_]?token|id[-_]?token|secret|client[-_]?secret|api[-_]?key|authorization[-_]?code|auth[-_]?code|oidc[a-z0-9_-]*(?:code|token))[A-Za-z0-9_-]*\b\s*[=:]\s*)(""(?:[^""\\]|\\.)*""|[^&;\s,""\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex KeyValuePairRegex();

        [GeneratedRegex(@"([?&](?:[^=&#]*(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_]?token|refresh[-_]?token|id[-_]?token|secret|client[-_]?secret|api[-_]?key|authorization[-_]?code|auth[-_]?code|oidc[a-z0-9_-]*(?:code|token))[^=&#]*|code)=)([^&#\s]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex QueryStringValueRegex();

        /// <summary>
        /// Word boundaries keep this to "authorization" or "proxy-authorization" as a whole word.
        /// </summary>
        [GeneratedRegex(@"(\b(?:proxy-)?authorization\b\s*[=:]\s*)(""(?:[^""\\]|\\.)*""|[^&;\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex AuthorizationHeaderKeyValueRegex();

        [GeneratedRegex(@"\b(Bearer\s+)([A-Za-z0-9._~+/\-=]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex BearerTokenRegex();

        [GeneratedRegex(@"(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_]?token|refresh[-_]?token|id[-_]?token|secret|client[-_]?secret|api[-_]?key|authorization[-_]?code|auth[-_]?code|oidc[a-z0-9_-]*(?:code|token))", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitiveNameRegex();
    }
}
