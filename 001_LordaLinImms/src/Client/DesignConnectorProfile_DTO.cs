/*
 * A named design connector profile with description, disabled flag and audit fields for who
 * created and updated it and when. It owns its drawing sets and element rules as lists, and each
 * DesignConnectorElementRule_DTO in ElementRules references this profile back through its Profile
 * property.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DesignConnectorProfile.
    /// </summary>
    public class DesignConnectorProfile_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "594cc54ef1ca38e508b4091a117c6dab";
        /// <summary>
        /// Created and Updated are nullable, so a missing timestamp stays null instead of
        /// DateTime's minimum value.
        /// </summary>
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        /// <summary>
        /// Both lists stay null when the JSON omits them; nothing here sets them to empty lists.
        /// </summary>
        [JsonPropertyName("drawingSets")]
        public IList<DrawingSet_DTO> DrawingSets { get; set; }
        [JsonPropertyName("elementRules")]
        public IList<DesignConnectorElementRule_DTO> ElementRules { get; set; }
    }
}
