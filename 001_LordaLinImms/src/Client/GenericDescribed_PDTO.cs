using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// GenericDescribed_PDTO
/// </summary>
public class GenericDescribed_PDTO : Generic_PDTO
{
    #region Data Properties
    /// <inheritdoc />
    [JsonPropertyName("description")]
    public string? Description { get; set; }
    #endregion Data Properties
}
