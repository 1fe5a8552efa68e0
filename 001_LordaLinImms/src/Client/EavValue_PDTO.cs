/*
 * Adds an untyped object "value" to GenericDescribed_PDTO.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EavValue_PDTO : GenericDescribed_PDTO
{
    [JsonPropertyName("value")]
    public object? Value { get; set; }
}
