using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAttributeString_DTO: SR Attribute String.
    /// </summary>
    /// <generated />
    public class SRAttributeString_DTO : EavString_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "234c4542296d2749dbd15e378e824ae2";

        /// <summary>
        /// SRAttributeString.sr: SR.
        /// Service request of the attribute.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        /// <summary>
        /// SRAttributeString_DTO.SRAttributeString_DTO().
        /// </summary>
        /// <generated />
        public SRAttributeString_DTO()
        {
        }
    }
}
