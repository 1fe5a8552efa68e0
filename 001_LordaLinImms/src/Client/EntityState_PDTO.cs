/*
 * Adds an optional reason, as a Generic_PDTO, to GenericDescribed_PDTO.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EntityState_PDTO : GenericDescribed_PDTO
{
    [JsonPropertyName("reason")]
    public Generic_PDTO? Reason { get; set; }
}
