/*
 * Closes EntityLink_DTO with SR_DTO at both ends and SRLinkType_DTO as the type.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRLink_DTO : EntityLink_DTO<SR_DTO, SR_DTO, SRLinkType_DTO>, IHasUUID
    {
        #region Members

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b76235b395b71ab1e663548aefc547bc";
        #endregion
    }
}
