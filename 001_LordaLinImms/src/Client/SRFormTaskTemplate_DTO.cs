/*
 * Specializes FormTaskTemplate_DTO by overriding ClassCode with its own fixed string.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFormTaskTemplate_DTO : FormTaskTemplate_DTO
    {
        #region Members

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5e57527e1eb9890cd554476cef12b6f5";
        #endregion
    }
}
