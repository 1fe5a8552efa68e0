/*
 * Ties an entity state to a logical role over the inherited id. Kind is plain text, so no
 * logical-state enum checks it when a reply is read.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of LogicalState.
    /// </summary>
    public class LogicalState_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5aedd838555a100b04bc7178d5dff823";
        [JsonPropertyName("kind")]
        public string Kind { get; set; }
        [JsonPropertyName("state")]
        public EntityState_DTO State { get; set; }
    }
}
