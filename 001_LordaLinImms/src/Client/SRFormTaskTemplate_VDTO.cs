/*
 * Extends SRFormTaskTemplate_DTO with the set template it belongs to.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRFormTaskTemplate_VDTO : SRFormTaskTemplate_DTO
    {
        #region Members

        [JsonPropertyName("formTaskSetTemplate")]
        public SRFormTaskSetTemplate_DTO FormTaskSetTemplate { get; set; }
        #endregion
    }
}
