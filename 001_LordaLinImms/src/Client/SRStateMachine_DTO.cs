/*
 * Service-request state machine type that adds nothing to EntityState_MachineDTO beyond its own
 * class code default.
 */
using System.Text.Json.Serialization;
// IMMS Class Code: 77bb0726653254b8d1459c741a6e6ee0

namespace LordaLin.Imms.Client;
public class SRStateMachine_DTO : EntityStateMachine_DTO
{
    [JsonPropertyName("classCode")]
    public override string ClassCode { get; set; } = "77bb0726653254b8d1459c741a6e6ee0";
}
