using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAttributeGroup_DTO: SR Attribute Group.
    /// </summary>
    /// <generated />
    public class SRAttributeGroup_DTO : AttributeGroup_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f3b7bdc71b4c5e4f710f288f0fcad4ba";

        /// <summary>
        /// SRAttributeGroup_DTO.SRAttributeGroup_DTO().
        /// </summary>
        /// <generated />
        public SRAttributeGroup_DTO()
        {
        }
    }
}
