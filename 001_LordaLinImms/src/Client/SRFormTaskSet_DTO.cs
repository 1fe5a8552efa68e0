/*
 * Specializes FormTaskSet_DTO by overriding ClassCode with its own fixed string.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFormTaskSet_DTO : FormTaskSet_DTO
    {
        #region Members

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5ec5798d5d62b523628e53c933c91be2";
        #endregion
    }
}
