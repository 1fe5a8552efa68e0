/*
 * Link record with its own id that pairs one organization with one point of contact. Both sides
 * are full DTOs serialized under fixed JSON names, and the class code has a type-specific default.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class OrganizationPointOfContact_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("organization")]
        public Organization_DTO Organization { get; set; }
        [JsonPropertyName("pointOfContact")]
        public PointOfContact_DTO PointOfContact { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "f7cb0988461b8f2d0f637912ed3abb11";
        public OrganizationPointOfContact_DTO() : base() { }
    }
}
