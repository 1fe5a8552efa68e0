// Stand-in for the maintenance server: the shape of seed.json (read with the client's own JsonDtoSerializer).
using System.Text.Json.Serialization;
using LordaLin.Imms.Client;

namespace ImmsServer;

/// <summary>
/// What the stand-in starts with: the API version it reports, the login providers, the users,
/// the entities by kind ("Contract", "Priority", "SR", "Device", …), each a DTO with its classCode,
/// the files to serve and the ids of the entities that stand deleted.
/// </summary>
public sealed class SeedData
{
    [JsonPropertyName("apiVersion")]
    public string ApiVersion { get; set; }
    [JsonPropertyName("logonBanner")]
    public bool LogonBanner { get; set; }
    [JsonPropertyName("providers")]
    public List<AuthenticationProvider_DTO> Providers { get; set; } = [];
    [JsonPropertyName("users")]
    public List<SeedUser> Users { get; set; } = [];
    [JsonPropertyName("entities")]
    public Dictionary<string, List<IModelId>> Entities { get; set; } = [];
    /// <summary>Files to serve, named by path beside the seed file.</summary>
    [JsonPropertyName("files")]
    public List<SeedFile> Files { get; set; } = [];
    /// <summary>Ids by kind of entities that stand deleted (deleted at start), for the deletion queries.</summary>
    [JsonPropertyName("deleted")]
    public Dictionary<string, List<long>> Deleted { get; set; } = [];
}
