/*
 * Carries a resolution to and from the server as JSON: its name, description and disabled flag,
 * approval, creation and update times with the User_DTO behind each, and lists of linked
 * DeviceIssue_DTO and SR_DTO objects.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of Resolution.
    /// </summary>
    public class Resolution_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// Each JsonPropertyName fixes the wire name, so renaming a C# property leaves the JSON
        /// unchanged; the class code default is this type's own and a deserialized payload replaces
        /// it.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "edf393a535210995f01930bfa3ec4227";
        [JsonPropertyName("approved")]
        public DateTime? Approved { get; set; }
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
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        /// <summary>
        /// Nested user objects stay null when the payload leaves them out.
        /// </summary>
        [JsonPropertyName("approvedBy")]
        public User_DTO ApprovedBy { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        [JsonPropertyName("deviceIssues")]
        public IList<DeviceIssue_DTO> DeviceIssues { get; set; }
        [JsonPropertyName("srs")]
        public IList<SR_DTO> Srs { get; set; }
    }
}
