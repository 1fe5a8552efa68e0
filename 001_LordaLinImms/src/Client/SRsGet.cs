using System.Text.Json.Serialization;
// IMMS Class Code: 02f9f407cf8205db532936860dfdf35a

namespace LordaLin.Imms.Client;
/// <summary>
/// A mobile fetch of service requests, returned as SR_MDTO, optionally filtered by id and by update
/// time.
/// </summary>
public class SRsGet : MobileAction<SR_MDTO>, IHasUpdatedAfter
{
    /// <summary>
    /// Declared as a set, so each requested id is held at most once.
    /// </summary>
    [JsonPropertyName("srIds")]
    public ISet<long>? SrIds { get; set; }

    /// <summary>
    /// Limits results to service requests updated on or after the provided time. This also causes inclusion of
    /// states/work tasks that have been removed from those service requests since the specified time.
    /// </summary>
    [JsonPropertyName("updatedAfter")]
    public DateTime? UpdatedAfter { get; set; }
}
