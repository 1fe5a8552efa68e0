using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a FormTaskSet
/// </summary>
public class FormTaskSet_DTO : TaskSet_DTO
{
    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "2fd04008749af5a6bcd2c2ed9d6aaefb";
}
