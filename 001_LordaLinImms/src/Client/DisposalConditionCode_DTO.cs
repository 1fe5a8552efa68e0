/*
 * A disposal condition code with name, title, description, display color, precedence and
 * compliance enum. It also has a disabled flag and audit fields for creation, update and last
 * modification.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DisposalConditionCode.
    /// </summary>
    public class DisposalConditionCode_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "158adf8e9ea1286e0d21e9dc2911f1a8";
        /// <summary>
        /// Color and Precedence are nullable ints, so a code may carry neither, and the compliance
        /// enum is nullable as well.
        /// </summary>
        [JsonPropertyName("color")]
        public int? Color { get; set; }
        [JsonPropertyName("compliance")]
        public AssetConditionCompliance? Compliance { get; set; }
        /// <summary>
        /// Created, LastModified and Updated are all nullable, so a missing value stays null rather
        /// than DateTime's minimum.
        /// </summary>
        [JsonPropertyName("created")]
        public DateTime? Created { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("precedence")]
        public int? Precedence { get; set; }
        [JsonPropertyName("title")]
        public string Title { get; set; }
        [JsonPropertyName("updated")]
        public DateTime? Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
    }
}
