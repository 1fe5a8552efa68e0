/*
 * Specializes the EAV condition-choice DTO by overriding ClassCode with a fixed string, which
 * keeps its value unless incoming JSON supplies its own classCode.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCategoryAttributeCondition_DTO : EavConditionChoice_DTO
    {
        #region Members

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "40f0db11d36736e7e3d4c85ebb5d7dc4";
        #endregion
    }
}
