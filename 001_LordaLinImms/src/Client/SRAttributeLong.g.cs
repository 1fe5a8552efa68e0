using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAttributeLong_DTO: SR Attribute Long.
    /// </summary>
    /// <generated />
    public class SRAttributeLong_DTO : EavLong_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "a0e62bc2ea795ddaa2c57fdeeac38ba9";

        /// <summary>
        /// SRAttributeLong.sr: SR.
        /// Service request of the attribute.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        /// <summary>
        /// SRAttributeLong_DTO.SRAttributeLong_DTO().
        /// </summary>
        /// <generated />
        public SRAttributeLong_DTO()
        {
        }
    }
}
