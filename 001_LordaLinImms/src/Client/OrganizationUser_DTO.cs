/*
 * Pairs an organization with a user. It does not extend EntityWithId_DTO; it implements IClassCode
 * itself and declares ClassCode virtual with its own default, so subclasses can still override it.
 */
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class OrganizationUser_DTO : IClassCode
    {
        [JsonPropertyName("organization")]
        public Organization_DTO Organization { get; set; }
        [JsonPropertyName("user")]
        public User_DTO User { get; set; }
        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; } = "d2c426e8e30f278eacb31c65ff95ddc4";
        public OrganizationUser_DTO() : base() { }
    }
}
