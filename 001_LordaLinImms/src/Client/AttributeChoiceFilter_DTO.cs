/*
 * Links two attribute choices as FilterBy and Filtered. Because AttributeChoice_DTO holds a
 * collection of these links, the two types refer to each other.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AttributeChoiceFilter_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("filterBy")]
        public AttributeChoice_DTO FilterBy { get; set; }

        [JsonPropertyName("filtered")]
        public AttributeChoice_DTO Filtered { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "b3c04056a8d8212f375ec9a9546e6099";
    }
}
