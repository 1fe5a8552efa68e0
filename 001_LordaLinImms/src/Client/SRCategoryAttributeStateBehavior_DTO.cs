/*
 * Specializes the EAV state-behavior DTO by overriding ClassCode with a fixed string, which stays
 * set unless incoming JSON carries a different classCode.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRCategoryAttributeStateBehavior_DTO : EavStateBehavior_DTO
    {
        #region Members

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "7fa760a6fdec7808c2df2e2081343b51";
        #endregion
    }
}
