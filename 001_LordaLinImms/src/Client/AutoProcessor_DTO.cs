/*
 * Carries an auto processor as JSON: name, description, rank, the active flag, and who created and
 * last updated it, and when.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of AutoProcessor.
    /// </summary>
    public class AutoProcessor_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "091cd280762b996d58d16cbd13f3930e";
        /// <summary>
        /// Not nullable, so an absent value reads as false.
        /// </summary>
        [JsonPropertyName("active")]
        public bool Active { get; set; }
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        /// <summary>
        /// Creator and last updater arrive as nested User_DTO objects, not as ids.
        /// </summary>
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// An absent rank reads as 0.
        /// </summary>
        [JsonPropertyName("rank")]
        public int Rank { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
    }
}
