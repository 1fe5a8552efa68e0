/*
 * Record with its own id that gives an organization a role value, serialized under fixed JSON
 * names with a type-specific class code default.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class OrganizationRole_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("organization")]
        public Organization_DTO Organization { get; set; }
        /// <summary>
        /// Nullable, so a role absent from JSON stays null rather than taking the enum's zero
        /// member.
        /// </summary>
        [JsonPropertyName("role")]
        public System.Nullable<OrganizationRoleEnum> Role { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "71acb8e868bbf8f953cfe58e93e9f230";
        public OrganizationRole_DTO() : base() { }
    }
}
