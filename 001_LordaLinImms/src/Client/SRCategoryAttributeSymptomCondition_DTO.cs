/*
 * Describes a symptom condition attached to an SRCategoryAttribute_DTO through Association, with
 * optional criteria, a descendant flag and a set of symptom links. Each link in Symptoms points
 * back here through its own Condition property, so a graph filled in both directions forms a
 * reference cycle.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCategoryAttributeSymptomCondition_DTO : EntityWithId_DTO
    {
        #region Members

        [JsonPropertyName("association")]
        public SRCategoryAttribute_DTO Association { get; set; }

        /// <summary>
        /// Nullable enum: stays null when the JSON omits criteria or sends null.
        /// </summary>
        [JsonPropertyName("criteria")]
        public EavConditionCriteria? Criteria { get; set; }

        /// <summary>
        /// Plain bool, so it reads false when the JSON omits includeDescendants.
        /// </summary>
        [JsonPropertyName("includeDescendants")]
        public bool IncludeDescendants { get; set; }

        [JsonPropertyName("symptoms")]
        public ICollection<SRCategoryAttributeSymptomConditionSymptom_DTO> Symptoms { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f9d845cd24093e9272d80f90894eaf36";
        #endregion
    }
}
