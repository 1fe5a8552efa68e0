/*
 * One transition of an entity state machine: its source and target states, the machine it belongs
 * to, the permission attached to it, flags and a uuid. It may point at another transition through
 * UndoTransition.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of MachineTransition.
    /// </summary>
    public class MachineTransition_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "48b40abf30e15e192b4b7cb2ed23be3d";
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("machine")]
        public EntityStateMachine_DTO Machine { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("permission")]
        public Permission_DTO Permission { get; set; }
        /// <summary>
        /// Rebuild, Undo and Disabled read as false when missing and are always written, since only
        /// nulls are skipped.
        /// </summary>
        [JsonPropertyName("rebuild")]
        public bool Rebuild { get; set; }
        [JsonPropertyName("source")]
        public EntityState_DTO Source { get; set; }
        [JsonPropertyName("target")]
        public EntityState_DTO Target { get; set; }
        [JsonPropertyName("undo")]
        public bool Undo { get; set; }
        /// <summary>
        /// Same type as this one, so transitions can nest. A nested one may carry only identity
        /// fields when ReferenceOnly is set.
        /// </summary>
        [JsonPropertyName("undoTransition")]
        public MachineTransition_DTO UndoTransition { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
    }
}
