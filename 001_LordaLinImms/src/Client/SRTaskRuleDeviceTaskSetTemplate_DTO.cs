/*
 * Join entity that links one SRTaskRuleDevice_DTO to one device task set template. A device entry
 * lists several of these in DeviceTaskSetTemplates.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 00374a4b68ec7684980139bfdb780183

namespace LordaLin.Imms.Client;
public class SRTaskRuleDeviceTaskSetTemplate_DTO : EntityWithId_DTO
{
    [JsonPropertyName("srTaskRuleDevice")]
    public SRTaskRuleDevice_DTO? SrTaskRuleDevice { get; set; }

    [JsonPropertyName("taskSetTemplate")]
    public DeviceTaskSetTemplate_DTO? TaskSetTemplate { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "00374a4b68ec7684980139bfdb780183";
}
