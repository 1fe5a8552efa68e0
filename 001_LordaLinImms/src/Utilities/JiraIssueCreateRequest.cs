using System.Text.Json.Serialization;

namespace LordaLin.Imms.Utilities;

/// <summary>
/// Payload for Jira issue creation.
/// </summary>
public sealed class JiraIssueCreateRequest
{
    /// <summary>
    /// Serialized as {"fields": {...}}, the envelope shape the issue-create endpoint expects.
    /// </summary>
    [JsonPropertyName("fields")]
    public JiraIssueCreateFields Fields { get; init; } = null!;
}

/// <summary>
/// Issue fields supported for Jira issue creation.
/// </summary>
public sealed class JiraIssueCreateFields
{
    /// <summary>
    /// Project, summary and issuetype have null! defaults and are not validated here. A missing one
    /// is only caught when Jira returns a non-success status, which then throws.
    /// </summary>
    [JsonPropertyName("project")]
    public JiraProject Project { get; init; } = null!;

    [JsonPropertyName("summary")]
    public string Summary { get; init; } = null!;

    /// <summary>
    /// Jira's field name is all lowercase "issuetype". The camel-case policy alone would give
    /// "issueType", so the attribute is required.
    /// </summary>
    [JsonPropertyName("issuetype")]
    public JiraIssueType IssueType { get; init; } = null!;

    /// <summary>
    /// Optional rich-text body in Atlassian Document Format (ADF).
    /// Use <see cref="JiraAdfDocument.FromPlainText"/> when submitting plain text.
    /// </summary>
    [JsonPropertyName("description")]
    public JiraAdfDocument? Description { get; init; }

    [JsonPropertyName("labels")]
    public string[]? Labels { get; init; }

    /// <summary>
    /// If Name is left null, the priority object serializes as {}, because nulls are dropped by the
    /// client's options.
    /// </summary>
    [JsonPropertyName("priority")]
    public JiraPriority? Priority { get; init; }
}

public sealed class JiraProject
{
    [JsonPropertyName("key")]
    public string Key { get; init; } = null!;
}

public sealed class JiraIssueType
{
    [JsonPropertyName("name")]
    public string Name { get; init; } = null!;
}

public sealed class JiraPriority
{
    [JsonPropertyName("name")]
    public string? Name { get; init; }
}
