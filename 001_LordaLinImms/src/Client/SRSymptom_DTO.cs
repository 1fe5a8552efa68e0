using System.Text.Json.Serialization;
// IMMS Class Code: 96c940d3cbe55827cc37c166b6750dfa

namespace LordaLin.Imms.Client;
/// <summary>
/// Allows multiple Symptoms per SR. Important contracts use this.
/// </summary>
public class SRSymptom_DTO : EntityWithId_DTO, IHasUUID
{
    /// <summary>
    /// An optional link to the device issue this symptom was recorded under.
    /// </summary>
    [JsonPropertyName("deviceIssue")]
    public DeviceIssue_DTO? DeviceIssue { get; set; }

    [JsonPropertyName("sr")]
    public SR_DTO? Sr { get; set; }

    [JsonPropertyName("symptom")]
    public Symptom_DTO? Symptom { get; set; }

    /// <summary>
    /// Declared non-nullable without an initializer, so it is null until it is set or deserialized.
    /// </summary>
    [JsonPropertyName("uuid")]
    public string Uuid { get; set; }

    /// <summary>
    /// The value identifies this class when serialized as EntityWithId_DTO.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "96c940d3cbe55827cc37c166b6750dfa";
}
