using LordaLin.Imms.Client;
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRCategoryAttribute_DTO: SR Category Attribute.
    /// </summary>
    /// <generated />
    public class SRCategoryAttribute_DTO : EavAssociation_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "602ce5d5aa25e20d2fec912207f7af5c";

        /// <summary>
        /// SRCategoryAttribute.category: Category.
        /// Category the attribute is for.
        /// </summary>
        /// <generated />
        [JsonPropertyName("category")]
        public SRCategory_DTO Category { get; set; }

        /// <summary>
        /// SRCategoryAttribute.choiceConditions: Choice Conditions.
        /// All category attribute conditions for this category attribute.
        /// </summary>
        /// <generated />
        [JsonPropertyName("choiceConditions")]
        public ICollection<SRCategoryAttributeCondition_DTO> ChoiceConditions { get; set; }

        /// <summary>
        /// SRCategoryAttribute.contract: Contract.
        /// Contract the attribute is for.
        /// </summary>
        /// <generated />
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }

        /// <summary>
        /// SRCategoryAttribute.symptomCondition: Symptom Condition.
        /// </summary>
        /// <generated />
        [JsonPropertyName("symptomCondition")]
        public SRCategoryAttributeSymptomCondition_DTO SymptomCondition { get; set; }

        /// <summary>
        /// SRCategoryAttribute_DTO.SRCategoryAttribute_DTO().
        /// </summary>
        /// <generated />
        public SRCategoryAttribute_DTO()
        {
        }
    }
}
