/*
 * An EntityUpdate_DTO that also carries a StateUpdateRecord_DTO under "stateUpdate" and has its
 * own default classCode.
 */
namespace LordaLin.Imms.Client;

using System.Text.Json.Serialization;

public class EntityUpdateWithState_DTO : EntityUpdate_DTO
{
    [JsonPropertyName("stateUpdate")]
    public StateUpdateRecord_DTO? StateUpdate { get; set; }

    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "aca162cb24b8c7433fa7e39f37ce6871";
}
