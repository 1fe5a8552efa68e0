/*
 * Machine transition DTO whose only change is a fixed default for the overridden class code.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTMachineTransition_DTO : MachineTransition_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "fc5f186a8f6b9cb99e6651a49a2fc4c5";
    }

}
