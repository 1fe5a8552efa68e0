/*
 * SR link type that also carries a nullable Order for IHasOrder.
 */
using System.Text.Json.Serialization;
using FluentValidation;

namespace LordaLin.Imms.Client
{
    public partial class SRLinkType_DTO : EntityLinkType_DTO, IHasOrder
    {
        #region Members

        /// <summary>
        /// Null when the JSON gives no order.
        /// </summary>
        [JsonPropertyName("order")]
        public int? Order { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "a45397e421a566e13ae51379b018bfa5";
        #endregion
    }
}
