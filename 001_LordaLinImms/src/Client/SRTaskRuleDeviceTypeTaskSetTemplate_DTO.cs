/*
 * Join entity that links one SRTaskRuleDeviceType_DTO to one device task set template. A
 * device-type entry lists several of these in DeviceTaskSetTemplates.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 0e8529947ccfb367e31645cb16bd6495

namespace LordaLin.Imms.Client;
public class SRTaskRuleDeviceTypeTaskSetTemplate_DTO : EntityWithId_DTO
{
    [JsonPropertyName("srTaskRuleDeviceType")]
    public SRTaskRuleDeviceType_DTO? SrTaskRuleDeviceType { get; set; }

    [JsonPropertyName("taskSetTemplate")]
    public DeviceTaskSetTemplate_DTO? TaskSetTemplate { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "0e8529947ccfb367e31645cb16bd6495";
}
