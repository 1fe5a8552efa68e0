/*
 * Links one SRCategoryAttributeSymptomCondition_DTO to one Symptom_DTO as an entity with its own
 * id. Each condition lists these link objects in its Symptoms collection.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCategoryAttributeSymptomConditionSymptom_DTO : EntityWithId_DTO
    {
        #region Members

        [JsonPropertyName("condition")]
        public SRCategoryAttributeSymptomCondition_DTO Condition { get; set; }

        [JsonPropertyName("symptom")]
        public Symptom_DTO Symptom { get; set; }

        /// <summary>
        /// Fixed class code; the initializer runs on construction, so a deserialized object keeps
        /// it when the JSON omits classCode.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6c38c0c2a1fd3fca23717774b44a64ac";
        #endregion
    }
}
