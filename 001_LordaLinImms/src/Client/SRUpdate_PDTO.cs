using System.Text.Json.Serialization;
// IMMS Class Code: f141ec76360350925b9a516d8ebb836b

namespace LordaLin.Imms.Client;
/// <summary>
/// Carries no class code property of its own here, unlike the _DTO forms.
/// </summary>
public class SRUpdate_PDTO : EntityUpdate_PDTO
{
    /// <summary>
    /// This is a JSON string representation of the HistoryChange object, which is not persisted by IMMS.
    /// </summary>
    [JsonPropertyName("changes")]
    public string? Changes { get; set; }

    /// <summary>
    /// This is a reference in the P form (SR_PDTO), not SR_DTO.
    /// </summary>
    [JsonPropertyName("sr")]
    public SR_PDTO? Sr { get; set; }
}
