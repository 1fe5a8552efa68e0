/*
 * Sanitizes string-typed custom field values in place, but only when they contain something that
 * looks like HTML. CleanUnsafeHtmlValues walks every visible, non-blank string value and passes it
 * through the shared HtmlSanitizer when ContainsHtmlMarkup finds a tag. ContainsHtmlMarkup uses
 * the tag regexes and the dangerous-name set to tell real markup from tag-like text wedged between
 * letters or digits.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

using Ganss.Xss;

using LordaLin.Imms.Client;
using LordaLin.Imms.Models;

namespace LordaLin.Imms.Utilities;

public static class SafeHtmlHelper
{
    private static readonly HtmlSanitizer Sanitizer = new();
    /// <summary>
    /// A candidate tag is a '&lt;', optional spaces, then '/', '!' or a letter, running to a
    /// '&gt;'; "a &lt; 5" does not match because a digit follows.
    /// </summary>
    private static readonly Regex HtmlTagPattern = new(
        @"<\s*(?:/|!|[A-Za-z])[^<]*>",
        RegexOptions.Compiled);
    private static readonly Regex HtmlTagNamePattern = new(
        @"^<\s*/?\s*([A-Za-z][A-Za-z0-9]*)",
        RegexOptions.Compiled);
    /// <summary>
    /// Flags an href, src or on* attribute assignment preceded by whitespace or '/', ignoring case,
    /// anywhere inside the candidate tag.
    /// </summary>
    private static readonly Regex DangerousAttributePattern = new(
        @"[\s/](?:href|src|on[a-z0-9-]*)\s*=",
        RegexOptions.Compiled | RegexOptions.IgnoreCase);
    private static readonly ISet<string> DangerousTagNames =
        new HashSet<string>(System.StringComparer.OrdinalIgnoreCase)
    {
        "script", "style", "iframe", "img", "object", "embed", "svg", "math",
        "link", "meta", "base", "form", "input", "textarea", "button",
        "select", "option", "video", "audio", "source"
    };

    public static void CleanUnsafeHtmlValues(
        IDictionary<CustomFieldGroup, ICollection<CustomField>> groupTypeMap)
    {
        if (groupTypeMap == null)
            return;

        var customFields = groupTypeMap.Values.SelectMany(it => it).Where(
            it => it.TypeAttributeModel.Attribute.Datatype
                == EavDatatype.String);

        foreach (var customField in customFields)
        {
            var stringValues = customField.VisibleValues.Where(
                customFieldValue => !string.IsNullOrWhiteSpace(
                    customFieldValue.StringValue()));

            foreach (var visibleValue in stringValues)
            {
                var value = visibleValue.StringValue();
                // Values without markup are assigned back as they were.
                visibleValue.Value = ContainsHtmlMarkup(value)
                    ? Sanitizer.Sanitize(value)
                    : value;
            }
        }
    }

    private static bool ContainsHtmlMarkup(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
            return false;

        foreach (Match match in HtmlTagPattern.Matches(value))
        {
            if (!match.Success)
                continue;

            // Dangerous tags and attributes are checked first, so they count even when wedged
            // between letters or digits.
            if (IsDangerousTag(match.Value))
                return true;

            // In "5<abc>6" the match "<abc>" has a digit on both sides and is not dangerous, so it
            // is skipped and the value stays unsanitized. In "see <b>x</b>" the first tag follows
            // a space, so the method returns true.
            if (IsEmbeddedPseudoTag(value, match))
                continue;

            return true;
        }

        return false;
    }

    private static bool IsEmbeddedPseudoTag(string value, Match match)
    {
        var hasPreviousContent = match.Index > 0
            && char.IsLetterOrDigit(value[match.Index - 1]);

        var nextIndex = match.Index + match.Length;
        var hasNextContent = nextIndex < value.Length
            && char.IsLetterOrDigit(value[nextIndex]);

        return hasPreviousContent && hasNextContent;
    }

    private static bool IsDangerousTag(string tagValue)
    {
        // The name group also matches closing tags, so "</script>" is dangerous too.
        var match = HtmlTagNamePattern.Match(tagValue);
        return DangerousAttributePattern.IsMatch(tagValue)
            || match.Success && DangerousTagNames.Contains(match.Groups[1].Value);
    }

}
