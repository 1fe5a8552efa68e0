/*
 * EAV string value recorded against one SRHistory_DTO, which lists it in StringFields.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRHistoryString_DTO : EavString_DTO
    {
        #region Members

        [JsonPropertyName("history")]
        public SRHistory_DTO History { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "31ee91e53accebab3485763c6339c6bf";
        #endregion
    }
}
