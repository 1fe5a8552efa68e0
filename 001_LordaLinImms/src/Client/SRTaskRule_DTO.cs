using System.Text.Json.Serialization;
// IMMS Class Code: 982030857e21f646047e682943cd520c

namespace LordaLin.Imms.Client;
/// <summary>
/// A rule that generates tasks. It inherits all of the SRRule_DTO fields and overrides the class
/// code.
/// </summary>
public class SRTaskRule_DTO : SRRule_DTO
{
    /// <summary>
    /// This is nullable, so an omitted association type reads as null rather than the enum's first
    /// value.
    /// </summary>
    [JsonPropertyName("associationType")]
    public SRRuleAssociationType? AssociationType { get; set; }

    [JsonPropertyName("deviceTypes")]
    public ICollection<SRTaskRuleDeviceType_DTO>? DeviceTypes { get; set; }

    [JsonPropertyName("devices")]
    public ICollection<SRTaskRuleDevice_DTO>? Devices { get; set; }

    /// <summary>
    /// When defining a task generation strategy that groups devices by location, this is the LocationType that acts as the grouping factor.
    /// For example, if this value is Department, then the rule can produce one service request per contract+device type+department in which the
    /// contract has devices of that type.
    /// </summary>
    [JsonPropertyName("groupingLocationType")]
    public LocationType_DTO? GroupingLocationType { get; set; }

    /// <summary>
    /// This works together with GroupingLocationType, which only matters for location-based
    /// grouping.
    /// </summary>
    [JsonPropertyName("groupingStrategy")]
    public SRTaskRuleGroupingStrategy? GroupingStrategy { get; set; }

    [JsonPropertyName("locations")]
    public ICollection<SRTaskRuleLocation_DTO>? Locations { get; set; }

    /// <summary>
    /// This is identical to Devices other than being a different class, so that its identity is maintained under class polymorphism
    /// </summary>
    [JsonPropertyName("systems")]
    public ICollection<SRTaskRuleSystem_DTO>? Systems { get; set; }

    /// <summary>
    /// This is nullable, so an omitted value stays null rather than defaulting.
    /// </summary>
    [JsonPropertyName("taskGeneration")]
    public SRTaskRuleTaskGeneration? TaskGeneration { get; set; }

    /// <summary>
    /// Replaces the SRRule_DTO code so the subclass survives a round trip as a base reference.
    /// </summary>
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "982030857e21f646047e682943cd520c";
}
