/*
 * Category state machine link DTO that adds a contract, serialized under the key contract, and a
 * fixed class code default.
 */
using System.Text.Json.Serialization;


namespace LordaLin.Imms.Client
{
    public class WTStateMachineLink_DTO : CategoryStateMachineLink_DTO
    {
        [JsonPropertyName("contract")]
        public Contract_DTO Contract{ get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b15b5e5b90fb97d6d92936ef63862d74";
    }

}
