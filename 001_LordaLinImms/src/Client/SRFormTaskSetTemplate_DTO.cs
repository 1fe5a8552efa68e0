/*
 * Specializes FormTaskSetTemplate_DTO by overriding ClassCode with its own fixed string.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFormTaskSetTemplate_DTO : FormTaskSetTemplate_DTO
    {
        #region Members

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "8ec2c494e8203ae3cdb912570facc659";
        #endregion
    }
}
