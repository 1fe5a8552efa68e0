using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// Generic_PDTO
/// </summary>
public class Generic_PDTO : IHasId
{
    #region Data Properties
    /// <inheritdoc />
    [JsonPropertyName("id")]
    public long Id { get; set; }

    /// <inheritdoc />
    [JsonPropertyName("name")]
    public string? Name { get; set; }

    /// <inheritdoc />
    [JsonPropertyName("uuid")]
    public string? Uuid { get; set; }
    #endregion Data Properties
}
