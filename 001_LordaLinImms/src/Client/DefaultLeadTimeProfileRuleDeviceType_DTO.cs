/*
 * Join entity linking one lead-time rule to one device type. The rule's DeviceTypes collection
 * holds these entries, which gives a many-to-many link between rules and device types.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DefaultLeadTimeProfileRuleDeviceType_DTO : EntityWithId_DTO
{
    [JsonPropertyName("deviceType")]
    public DeviceType_DTO DeviceType { get; set; }

    [JsonPropertyName("leadTimeProfileRule")]
    public DefaultLeadTimeProfileRule_DTO LeadTimeProfileRule { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "be9341cd506be7cf6db68e9e83f07518";
}
