// Stand-in for the maintenance server: a file the seed names (a drawing's .splnx, an attachment), read from beside the seed file at start.
using System.Text.Json.Serialization;

namespace ImmsServer;

/// <summary>The id the file is served under (an entity part's FileMetaData names it), its path relative to the seed file and its content type.</summary>
public sealed class SeedFile
{
    [JsonPropertyName("id")]
    public long Id { get; set; }
    [JsonPropertyName("path")]
    public string Path { get; set; }
    [JsonPropertyName("contentType")]
    public string ContentType { get; set; }
}
