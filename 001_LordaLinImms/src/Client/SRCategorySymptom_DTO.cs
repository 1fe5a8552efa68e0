/*
 * Associates one SRCategory_DTO with one Symptom_DTO as its own entity with an id, serialized
 * under fixed JSON property names and a fixed classCode.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCategorySymptom_DTO : EntityWithId_DTO
    {
        #region Members

        [JsonPropertyName("category")]
        public SRCategory_DTO Category { get; set; }

        [JsonPropertyName("symptom")]
        public Symptom_DTO Symptom { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "7d4a27f2285e19617e2063775a35a758";
        #endregion
    }
}
