/*
 * Mobile form of SRState_DTO. It adds the PM task states and WT states required by this state, and
 * replaces the inherited class code default with its own.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 8e46e6d17ed748fc92f2d3eacae0f937

namespace LordaLin.Imms.Client;
/// <summary>
/// MobileDTO
/// </summary>
public class SRState_MDTO : SRState_DTO
{
    [JsonPropertyName("requiredPMTaskStates")]
    public string RequiredPMTaskStates { get; set; }

    [JsonPropertyName("requiredWTStates")]
    public ICollection<WTState_DTO>? RequiredWTStates { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "8e46e6d17ed748fc92f2d3eacae0f937";
}
