/*
 * Carries a budget category as JSON: its name, description, disabled flag, creation and update
 * times and users, update notes, uuid, and the asset types it covers.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of BudgetCategory.
    /// </summary>
    public class BudgetCategory_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "a85c7969feee87b3495809cb3ce1d8fd";
        /// <summary>
        /// The three timestamps are nullable, so absent ones stay null.
        /// </summary>
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("updateNotes")]
        public string UpdateNotes { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        /// <summary>
        /// Stays null when the JSON has no assetTypes. An empty array gives an empty list instead.
        /// </summary>
        [JsonPropertyName("assetTypes")]
        public IList<AssetType_DTO> AssetTypes { get; set; }
    }
}
