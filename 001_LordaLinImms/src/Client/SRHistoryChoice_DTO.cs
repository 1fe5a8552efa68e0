/*
 * EAV choice value recorded against one SRHistory_DTO, which lists it in ChoiceFields.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRHistoryChoice_DTO : EavChoiceValue_DTO
    {
        #region Members

        [JsonPropertyName("history")]
        public SRHistory_DTO History { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "bff08dc5473db66ecfe383e2d2182df1";
        #endregion
    }
}
