using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAttributeDatetime_DTO: SR Attribute Datetime.
    /// </summary>
    /// <generated />
    public class SRAttributeDatetime_DTO : EavDatetime_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "fd053fa277331b1181b091111b6135af";

        /// <summary>
        /// SRAttributeDatetime.sr: SR.
        /// Service request of the attribute.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        /// <summary>
        /// SRAttributeDatetime_DTO.SRAttributeDatetime_DTO().
        /// </summary>
        /// <generated />
        public SRAttributeDatetime_DTO()
        {
        }
    }
}
