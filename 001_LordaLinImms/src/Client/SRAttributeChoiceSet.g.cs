using LordaLin.Imms.Client;
using System;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// SRAttributeChoiceSet_DTO: SR Attribute Choice Set. SR Attribute Choice Set.
    /// </summary>
    /// <generated />
    public class SRAttributeChoiceSet_DTO : ChoiceSet_DTO
    {
        /// <summary>
        /// IHasClassCode.ClassCode:
        /// </summary>
        /// <generated />
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "8c468cd7e2f4ade773ba8522e61411e7";

        /// <summary>
        /// SRAttributeChoiceSet_DTO.SRAttributeChoiceSet_DTO().
        /// </summary>
        /// <generated />
        public SRAttributeChoiceSet_DTO()
        {
        }
    }
}
