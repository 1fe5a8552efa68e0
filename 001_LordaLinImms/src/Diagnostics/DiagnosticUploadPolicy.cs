/*
 * Scrubs diagnostic text, property bags and exceptions before upload by swapping sensitive values
 * for a fixed placeholder. SanitizeDiagnosticText runs an ordered chain of regex replacements over
 * free text. SanitizeProperties redacts whole values whose keys look sensitive and passes the
 * remaining values through that text chain. SanitizePropertiesInPlace writes that result back into
 * the caller's dictionary. CreateSafeException rebuilds an exception chain keeping only type names
 * and stack traces, while server URIs and user ids are replaced outright.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Text.RegularExpressions;

namespace LordaLin.Imms.Diagnostics
{
    public static partial class DiagnosticUploadPolicy
    {
        public const string Redacted = "[REDACTED]";

        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.CultureInvariant;

        /// <summary>
        /// Log files are attached only for feedback the user started; the flag is returned
        /// unchanged.
        /// </summary>
        public static bool ShouldAttachLogFiles(bool userInitiatedFeedback) => userInitiatedFeedback;

        public static string SanitizeDiagnosticText(string value)
        {
            // Null and empty input come back as given, so a null stays null for the caller.
            if (string.IsNullOrEmpty(value))
            {
                return value;
            }

            // Whole-line header redaction runs first, so a line like "Access Token: abc" is
            // already reduced to its placeholder before the narrower passes below see it.
            var sanitized = SensitiveHeaderLineRegex().Replace(value, "$1" + Redacted);
            sanitized = SensitiveJsonStringRegex().Replace(sanitized, "$1\"" + Redacted + "\"");
            sanitized = SensitiveJsonPrimitiveRegex().Replace(sanitized, "$1\"" + Redacted + "\"");
            // Any line shaped like "name: (digits):" loses both the name and the number, e.g.
            // "Press A: (42): slow" becomes "[REDACTED]: ([REDACTED]): slow".
            sanitized = SlowContractLoadRegex().Replace(sanitized, match => $"{Redacted}: ({Redacted}):");
            // Whole http/https URLs, up to whitespace, comma or semicolon, are removed here, so
            // the later query-string passes only catch query fragments that appear without a
            // scheme.
            sanitized = UriRegex().Replace(sanitized, Redacted);
            // The SQL-style pass requires '=', and a quoted value is taken whole, e.g. "UserId =
            // 'bob'" becomes "UserId = [REDACTED]"; the compact pass after it also accepts ':'.
            sanitized = SensitiveSqlValueRegex().Replace(sanitized, match => $"{match.Groups[1].Value}{Redacted}");
            sanitized = SensitiveCompactKeyValueRegex().Replace(sanitized, match => $"{match.Groups[1].Value}{Redacted}");
            // This pass takes the value up to a comma, semicolon or line end, so spaces inside it
            // are covered: "Production Cell: Press 4, ok" becomes "Production Cell: [REDACTED],
            // ok".
            sanitized = SensitiveKeyValueRegex().Replace(sanitized, match => $"{match.Groups[1].Value}{Redacted}");
            sanitized = SensitiveCompactIdentifierRegex().Replace(sanitized, match => $"{match.Groups[1].Value}{Redacted}");
            // A parameter whose name contains a sensitive word keeps its name, e.g. "&api_key=abc"
            // becomes "&api_key=[REDACTED]".
            sanitized = QueryStringRegex().Replace(sanitized, "$1" + Redacted);
            // Identifier parameters are matched by exact name, e.g. "?jobId=77&x=1" becomes
            // "?jobId=[REDACTED]&x=1".
            sanitized = SensitiveIdentifierValueRegex().Replace(sanitized, "$1" + Redacted);
            // Catches bearer tokens in free text that no earlier key-based pass matched.
            sanitized = BearerRegex().Replace(sanitized, "$1" + Redacted);
            return sanitized;
        }

        public static IDictionary<string, string> SanitizeProperties(IDictionary<string, string> properties)
        {
            if (properties == null)
            {
                return null;
            }

            // The copy keeps every key; a sensitive key gets the placeholder even when its value
            // is null, other values go through the text chain.
            var sanitized = new Dictionary<string, string>(properties.Count);
            foreach (var kvp in properties)
            {
                sanitized[kvp.Key] = IsSensitivePropertyName(kvp.Key)
                    ? Redacted
                    : SanitizeDiagnosticText(kvp.Value);
            }
            return sanitized;
        }

        public static void SanitizePropertiesInPlace(IDictionary<string, string> properties)
        {
            if (properties == null)
            {
                return;
            }

            // The loop enumerates the separate sanitized copy, so the caller's dictionary is only
            // written to, each existing key overwritten and none added or removed.
            foreach (var kvp in SanitizeProperties(properties))
            {
                properties[kvp.Key] = kvp.Value;
            }
        }

        /// <summary>
        /// Null stays null so callers can still tell an absent URI from a present one; any other
        /// URI becomes the placeholder.
        /// </summary>
        public static string GetSafeServerUri(Uri uri) => uri == null ? null : Redacted;

        public static string GetSafeUserId(long userId) => Redacted;

        public static Exception CreateSafeException(Exception exception)
        {
            if (exception == null)
            {
                return null;
            }

            // The message keeps only the type's full name, e.g. "System.IO.IOException:
            // [REDACTED]", and the recursion follows only the InnerException chain, one level per
            // inner exception.
            var safe = new Exception(
                $"{exception.GetType().FullName}: {Redacted}",
                CreateSafeException(exception.InnerException));

            if (!string.IsNullOrWhiteSpace(exception.StackTrace))
            {
                // The original stack trace text is carried over onto the new exception, which has
                // never been thrown, so the trace stays visible in the uploaded copy.
                ExceptionDispatchInfo.SetRemoteStackTrace(safe, exception.StackTrace);
            }
            return safe;
        }

        /// <summary>
        /// Null or whitespace names count as not sensitive.
        /// </summary>
        private static bool IsSensitivePropertyName(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return false;
            }

            // The regex must match the whole name, so "User" is sensitive by this check but
            // "UserAgent" is not; the "Id" and "ID" suffixes are case-sensitive, so "JobId" and
            // "SessionID" match while "Valid" does not.
            return SensitivePropertyNameRegex().IsMatch(name)
                || name.EndsWith("Id", StringComparison.Ordinal)
                || name.EndsWith("ID", StringComparison.Ordinal)
                || name.EndsWith("_id", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith("-id", StringComparison.OrdinalIgnoreCase)
                || name.EndsWith("SyncId", StringComparison.Ordinal)
                || name.Contains("token", StringComparison.OrdinalIgnoreCase)
                || name.Contains("secret", StringComparison.OrdinalIgnoreCase)
                || name.Contains("password", StringComparison.OrdinalIgnoreCase)
                || name.Contains("authorization", StringComparison.OrdinalIgnoreCase)
                || name.Contains("uuid", StringComparison.OrdinalIgnoreCase);
        }

        [GeneratedRegex(@"https?://[^\s,;]+", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex UriRegex();

        [GeneratedRegex(@"([?&;][^=&#;]*(?:token|code|key|secret|password|authorization|auth)[^=&#;]*=)([^&#;\s]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex QueryStringRegex();

        [GeneratedRegex(@"\b(Bearer\s+)([A-Za-z0-9._~+/\-=]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex BearerRegex();

        /// <summary>
        /// Multiline mode lets '^' anchor at each line start; the name part may not contain a
        /// colon, and only digits are accepted inside the parentheses.
        /// </summary>
        [GeneratedRegex(@"(?m)^([^\r\n:]+:\s*\(\s*)\d+(\s*\):)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SlowContractLoadRegex();

        /// <summary>
        /// Captures a header-like name containing a sensitive word, the colon and spacing as group
        /// 1, and the rest of the line as the value.
        /// </summary>
        [GeneratedRegex(@"(?im)^(\s*[A-Za-z0-9 _-]*(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_ ]?token|refresh[-_ ]?token|id[-_ ]?token|secret|client[-_ ]?secret|api[-_ ]?key|authorization[-_ ]?code|auth[-_ ]?code|oidc[a-z0-9 _-]*(?:code|token))[A-Za-z0-9 _-]*\s*:\s*)([^\r\n]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitiveHeaderLineRegex();

        /// <summary>
        /// Unlike the header pattern, JSON keys containing "user" or "uuid" also count as sensitive
        /// here.
        /// </summary>
        [GeneratedRegex(@"(""(?:[^""\\]|\\.)*(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_ ]?token|refresh[-_ ]?token|id[-_ ]?token|secret|client[-_ ]?secret|api[-_ ]?key|authorization[-_ ]?code|auth[-_ ]?code|oidc[a-z0-9 _-]*(?:code|token)|user|uuid)(?:[^""\\]|\\.)*""\s*:\s*)""(?:[^""\\]|\\.)*", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitiveJsonStringRegex();

        [GeneratedRegex(@"(""(?:[^""\\]|\\.)*(?:authorization|auth(?:entication)?|cookie|set-cookie|password|passcode|token|access[-_ ]?token|refresh[-_ ]?token|id[-_ ]?token|secret|client[-_ ]?secret|api[-_ ]?key|authorization[-_ ]?code|auth[-_ ]?code|oidc[a-z0-9 _-]*(?:code|token)|user|uuid)(?:[^""\\]|\\.)*""\s*:\s*)(-?\d+(?:\.\d+)?(?:[eE][+-]?\d+)?|true|false|null)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitiveJsonPrimitiveRegex();

        /// <summary>
        /// A value quoted in single or double quotes is taken whole; an unquoted one ends at
        /// whitespace, a comma, a semicolon or ')'.
        /// </summary>
        [GeneratedRegex(@"\b((?:ServerUri|AccountUrl|UserName|ContractName|ProductionCell|ProductionCellName|ProductionLine|ProductionLineName)\s*[:=]\s*)(?:'[^']*'|""[^""]*""|[^\s,;)]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitiveCompactKeyValueRegex();

        [GeneratedRegex(@"\b((?:Server Url|Account Url|User(?:name| Id)?|Job ID|Contract(?: Name| Sync Id|SyncId| Id)?|Production Cell(?: Name)?|Production Line(?: Name)?|WiFi Network|UUID|Uuid|Authorization|Cookie|Set-Cookie|Password|Access[-_ ]?Token|Refresh[-_ ]?Token|Client[-_ ]?Secret)\s*[:=]\s*)([^\r\n,;]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitiveKeyValueRegex();

        [GeneratedRegex(@"\b((?:UserId|JobId|CaseId|AccountId|SessionId|ContractId|ContractSyncId|SelectId|UUID|Uuid)\s*[:=]\s*)(?:'[^']*'|""[^""]*""|[^\s,;)]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitiveCompactIdentifierRegex();

        [GeneratedRegex(@"\b((?:User|UserId|JobId|CaseId|AccountId|SessionId|ContractId|ContractSyncId|Uuid|UUID|ServerUri|Authorization|Cookie|Password|AccessToken|RefreshToken|Token|Secret)\s*=\s*)(?:'[^']*'|""[^""]*""|[^\s,;)]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitiveSqlValueRegex();

        [GeneratedRegex(@"([?&;](?:selectId|userId|jobId|accountId|sessionId|contractId|contractSyncId|uuid)=)([^&#;\s]+)", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitiveIdentifierValueRegex();

        /// <summary>
        /// Anchored at both ends, so only these exact names, in any case, match.
        /// </summary>
        [GeneratedRegex(@"^(?:ServerUri|Server Url|Account Url|Username|User|Authorization|Cookie|Set-Cookie|Password|AccessToken|RefreshToken|ClientSecret|Contract|ContractName|ContractSyncId|ProductionCell|ProductionCellName|ProductionLine|ProductionLineName|WiFi Network|Uuid|UUID)$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant)]
        private static partial Regex SensitivePropertyNameRegex();
    }
}
