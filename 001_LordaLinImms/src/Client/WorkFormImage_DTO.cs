/*
 * Holds the JSON shape of an image tied to a WorkFormRevision_DTO, with file metadata, audit users
 * and timestamps; its LastModified property fills the IHasLastModified contract.
 */
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormImage_DTO : EntityWithId_DTO, IHasLastModified
    {
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("file")]
        public FileMetaData_DTO File { get; set; }
        /// <summary>
        /// Kept separately from File, so the two values can disagree; nothing in this class links
        /// them.
        /// </summary>
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
        [JsonPropertyName("revision")]
        public WorkFormRevision_DTO Revision { get; set; }
        /// <summary>
        /// Nullable, so an absent key stays null instead of taking the enum's zero value.
        /// </summary>
        [JsonPropertyName("type")]
        public WorkFormImageType? Type { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6fd99cdd732e53fbd93681012dd67494";
    }
}
