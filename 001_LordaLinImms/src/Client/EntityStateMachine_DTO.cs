/*
 * State machine sent between client and server: name, description, default initial state, its
 * transitions and audit fields over the inherited id. Machine and transitions point at each other,
 * since MachineTransition_DTO holds its machine. With the default serializer settings, a reply is
 * read as this type only when its class code matches the code below.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of EntityStateMachine.
    /// </summary>
    public class EntityStateMachine_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "81d48e4c7a72c44640f0d40f29e8a4f6";
        /// <summary>
        /// With the default serializer settings, this is read from epoch milliseconds into local
        /// time, and a null value is left out when written.
        /// </summary>
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("defaultInitialState")]
        public EntityState_DTO DefaultInitialState { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        /// <summary>
        /// Each transition is read as the concrete DTO of its own class code, and it may carry only
        /// its identity fields when ReferenceOnly is set.
        /// </summary>
        [JsonPropertyName("transitions")]
        public IList<MachineTransition_DTO> Transitions { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
    }
}
