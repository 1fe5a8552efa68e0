using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAttributeDouble_DTO: SR Attribute Double.
    /// </summary>
    /// <generated />
    public class SRAttributeDouble_DTO : EavDouble_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b92dbaecb1c4ffa22e759428ee758f7a";

        /// <summary>
        /// SRAttributeDouble.sr: SR.
        /// Service request of the attribute.
        /// </summary>
        /// <generated />
        [JsonPropertyName("sr")]
        public SR_DTO Sr { get; set; }

        /// <summary>
        /// SRAttributeDouble_DTO.SRAttributeDouble_DTO().
        /// </summary>
        /// <generated />
        public SRAttributeDouble_DTO()
        {
        }
    }
}
