/*
 * Choice that belongs to an EAV attribute, can be disabled and carries filter links. Each filter
 * link holds choices again, so a fully populated object graph can loop back on itself.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class AttributeChoice_DTO : Choice_DTO, ICanBeDisabled
    {
        [JsonPropertyName("attribute")]
        public EavAttribute_DTO Attribute { get; set; }

        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }

        [JsonPropertyName("filterBy")]
        public System.Collections.Generic.ICollection<AttributeChoiceFilter_DTO> FilterBy { get; set; }

        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "3fab90ef530cf4307e7eb729872bd988";
    }
}
