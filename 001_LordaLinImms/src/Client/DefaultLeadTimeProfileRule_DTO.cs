/*
 * One rule in a default lead-time profile: a number of days for going from one device state to
 * another, with an optional type. The device types it applies to are listed through
 * DefaultLeadTimeProfileRuleDeviceType_DTO join entries.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DefaultLeadTimeProfileRule_DTO : EntityWithId_DTO
{
    [JsonPropertyName("deviceTypes")]
    public ICollection<DefaultLeadTimeProfileRuleDeviceType_DTO> DeviceTypes { get; set; }

    [JsonPropertyName("fromState")]
    public DeviceState_DTO FromState { get; set; }

    /// <summary>
    /// LeadTimeDays is a non-nullable int, so a rule read from JSON that omits it gets 0 days.
    /// </summary>
    [JsonPropertyName("leadTimeDays")]
    public int LeadTimeDays { get; set; }

    [JsonPropertyName("leadTimeProfile")]
    public DefaultLeadTimeProfile_DTO LeadTimeProfile { get; set; }

    [JsonPropertyName("toState")]
    public DeviceState_DTO ToState { get; set; }

    [JsonPropertyName("type")]
    public LeadTimeType? Type { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "bfa8277f86e15a18f06128813358e6b6";
}
