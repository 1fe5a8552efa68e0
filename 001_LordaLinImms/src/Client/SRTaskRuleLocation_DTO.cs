/*
 * Location entry of an SRTaskRule_DTO, held in that rule's Locations collection, pairing one
 * location with a back-reference to the rule.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 2c50399c16d0531b10fb40dc519f4f47

namespace LordaLin.Imms.Client;
public class SRTaskRuleLocation_DTO : EntityWithId_DTO
{
    [JsonPropertyName("location")]
    public Location_DTO? Location { get; set; }

    [JsonPropertyName("srTaskRule")]
    public SRTaskRule_DTO? SrTaskRule { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "2c50399c16d0531b10fb40dc519f4f47";
}
