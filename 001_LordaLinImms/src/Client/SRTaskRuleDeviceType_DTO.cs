/*
 * Device-type entry of an SRTaskRule_DTO, held in that rule's DeviceTypes collection. It names one
 * device type, points back to its rule, and reaches its task set templates through
 * SRTaskRuleDeviceTypeTaskSetTemplate_DTO join rows.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 3044a3299ea460adf365aefc351fe875

namespace LordaLin.Imms.Client;
public class SRTaskRuleDeviceType_DTO : EntityWithId_DTO
{
    [JsonPropertyName("deviceTaskSetTemplates")]
    public ICollection<SRTaskRuleDeviceTypeTaskSetTemplate_DTO>? DeviceTaskSetTemplates { get; set; }

    [JsonPropertyName("deviceType")]
    public DeviceType_DTO? DeviceType { get; set; }

    [JsonPropertyName("srTaskRule")]
    public SRTaskRule_DTO? SrTaskRule { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "3044a3299ea460adf365aefc351fe875";
}
