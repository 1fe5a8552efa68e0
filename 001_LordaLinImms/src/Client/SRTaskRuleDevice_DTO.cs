/*
 * Device entry of an SRTaskRule_DTO, held in that rule's Devices collection. It names one device,
 * points back to its rule, and reaches its task set templates through
 * SRTaskRuleDeviceTaskSetTemplate_DTO join rows.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 71215e805c1e0626d05b9104fd268ee5

namespace LordaLin.Imms.Client;
public class SRTaskRuleDevice_DTO : EntityWithId_DTO
{
    [JsonPropertyName("device")]
    public Device_DTO? Device { get; set; }

    [JsonPropertyName("deviceTaskSetTemplates")]
    public ICollection<SRTaskRuleDeviceTaskSetTemplate_DTO>? DeviceTaskSetTemplates { get; set; }

    [JsonPropertyName("srTaskRule")]
    public SRTaskRule_DTO? SrTaskRule { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "71215e805c1e0626d05b9104fd268ee5";
}
