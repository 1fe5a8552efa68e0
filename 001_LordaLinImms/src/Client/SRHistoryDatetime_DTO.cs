/*
 * EAV datetime value recorded against one SRHistory_DTO, which lists it in TimeFields.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRHistoryDatetime_DTO : EavDatetime_DTO
    {
        #region Members

        [JsonPropertyName("history")]
        public SRHistory_DTO History { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "cd671a3e77fe052f2afca52d67069ba6";
        #endregion
    }
}
