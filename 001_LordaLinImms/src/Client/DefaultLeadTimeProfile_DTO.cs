/*
 * A named, described lead-time profile that owns a set of rules and lists the devices it is
 * assigned to. It also carries created and updated stamps along with the users responsible for
 * each. Each rule points back to its profile through LeadTimeProfile, so an object graph filled in
 * from both sides is cyclic.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class DefaultLeadTimeProfile_DTO : EntityWithId_DTO, IDescribed, INamed
{
    [JsonPropertyName("created")]
    public DateTime? Created { get; set; }

    [JsonPropertyName("createdBy")]
    public User_DTO CreatedBy { get; set; }

    [JsonPropertyName("description")]
    public string Description { get; set; }

    [JsonPropertyName("devices")]
    public ICollection<Device_DTO> Devices { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("rules")]
    public ICollection<DefaultLeadTimeProfileRule_DTO> Rules { get; set; }

    [JsonPropertyName("updated")]
    public DateTime? Updated { get; set; }

    [JsonPropertyName("updatedBy")]
    public User_DTO UpdatedBy { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "81749d4d6458c2c9ca9f4e0619c6909d";
}
