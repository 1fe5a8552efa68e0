using System.Text.Json.Serialization;
// IMMS Class Code: eaedbb9ca0b86c39c97f3926ca6cfa5f

namespace LordaLin.Imms.Client;
/// <summary>
/// Links a category to an SR state machine, optionally narrowed to a single contract.
/// </summary>
public class SRStateMachineLink_DTO : CategoryStateMachineLink_DTO
{
    /// <summary>
    /// The contract that this SR state machine link is specific to. If null, the link
    /// defines the SR state machine to use by default for this category across all contracts.
    /// </summary>
    [JsonPropertyName("contract")]
    public Contract_DTO? Contract { get; set; }

    /// <summary>
    /// Overrides the inherited code, so the link serializes as the SR-specific type.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "eaedbb9ca0b86c39c97f3926ca6cfa5f";
}
