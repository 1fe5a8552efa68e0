/*
 * Records that an entity was deleted, with when, by which user and its uuid, on top of the id
 * fields inherited from EntityWithId_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeletedEntity.
    /// </summary>
    public class DeletedEntity_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// DeletedSR_DTO overrides this default again with its own code.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "a4194c77e997afa2ed7b92a27e682c12";
        [JsonPropertyName("deleted")]
        public DateTime? Deleted { get; set; }
        [JsonPropertyName("deletedBy")]
        public User_DTO DeletedBy { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
    }
}
