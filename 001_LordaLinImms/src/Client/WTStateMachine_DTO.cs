/*
 * Entity state machine DTO whose only change is a fixed default for the overridden class code.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTStateMachine_DTO : EntityStateMachine_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "50779023a9808975ae55eb4079f8df94";
    }

}
