/*
 * Builds the small Atlassian Document Format tree sent as a Jira issue description: a document
 * holds paragraphs and each paragraph holds text nodes. The JSON names are fixed by attributes, so
 * the serializer's naming policy does not change them. Plain text enters through FromPlainText,
 * which produces one paragraph per line.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Minimal Atlassian Document Format (ADF) body for Jira <c>description</c> fields.
/// </summary>
public sealed class JiraAdfDocument
{
    [JsonPropertyName("version")]
    public int Version { get; init; } = 1;

    [JsonPropertyName("type")]
    public string Type { get; init; } = "doc";

    [JsonPropertyName("content")]
    public JiraAdfParagraph[] Content { get; init; } = [];

    /// <summary>Splits text on line breaks; each line becomes a separate paragraph (empty lines use an empty paragraph node).</summary>
    public static JiraAdfDocument? FromPlainText(string? text)
    {
        // A null input gives a null document, which the Jira client's null-omitting serializer
        // options leave out of the request entirely.
        if (text is null)
        {
            return null;
        }

        // Converts CRLF first and then lone CR, so "a\r\n\r\nb" becomes "a\n\nb" rather than
        // gaining extra breaks.
        var normalized = text.Replace("\r\n", "\n", StringComparison.Ordinal).Replace('\r', '\n');
        var lines = normalized.Split('\n');
        // That example splits into "a", "" and "b", giving three paragraphs with an empty middle
        // one. An empty string still yields a single empty paragraph, and a trailing newline adds
        // a trailing empty paragraph.
        var paragraphs = lines.Select(
            static line => string.IsNullOrEmpty(line)
                ? new JiraAdfParagraph()
                : new JiraAdfParagraph
                {
                    Content = [new JiraAdfTextNode(line)],
                }).ToArray();

        return new JiraAdfDocument
        {
            Content = paragraphs,
        };
    }
}

public sealed class JiraAdfParagraph
{
    [JsonPropertyName("type")]
    public string Type { get; init; } = "paragraph";

    [JsonPropertyName("content")]
    public JiraAdfTextNode[] Content { get; init; } = [];
}

public sealed class JiraAdfTextNode
{
    public JiraAdfTextNode()
    {
    }

    public JiraAdfTextNode(string text)
    {
        Text = text;
    }

    [JsonPropertyName("type")]
    public string Type { get; init; } = "text";

    [JsonPropertyName("text")]
    public string Text { get; init; } = null!;
}
