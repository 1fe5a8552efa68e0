/*
 * Asset state machine that changes only the default class code of the entity state machine base.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AssetStateMachine_DTO : EntityStateMachine_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5efe65516be2484ca7a35220a48d199b";
    }
}
