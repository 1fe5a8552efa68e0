/*
 * Reads the id, key and self fields that Jira returns after an issue lookup or creation; fields
 * missing from the response stay null.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Utilities;

public sealed class JiraIssueResponse
{
    [JsonPropertyName("id")]
    public string? Id { get; init; }

    [JsonPropertyName("key")]
    public string? Key { get; init; }

    [JsonPropertyName("self")]
    public string? Self { get; init; }
}
