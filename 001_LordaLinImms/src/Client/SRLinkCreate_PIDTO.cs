/*
 * Input payload that links two SRs by id with a link type id; all three are nullable.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRLinkCreate_PIDTO
    {
        #region Members

        /// <summary>
        /// FromSrId and ToSrId set the direction of the link.
        /// </summary>
        [JsonPropertyName("fromSrId")]
        public long? FromSrId { get; set; }

        [JsonPropertyName("toSrId")]
        public long? ToSrId { get; set; }

        [JsonPropertyName("typeId")]
        public long? TypeId { get; set; }

        #endregion
    }
}
