/*
 * System entry of an SRTaskRule_DTO, held in its Systems collection; it has the same device and
 * rule references as SRTaskRuleDevice_DTO.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 8fe8a829ca446a6700e8b19eb74f4416

namespace LordaLin.Imms.Client;
public class SRTaskRuleSystem_DTO : EntityWithId_DTO
{
    [JsonPropertyName("device")]
    public Device_DTO? Device { get; set; }

    [JsonPropertyName("srTaskRule")]
    public SRTaskRule_DTO? SrTaskRule { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "8fe8a829ca446a6700e8b19eb74f4416";
}
