/*
 * Organization record: identity and naming fields, address, type and external status, plus the
 * lists of its asset models, contracts by role, employees, points of contact and roles. Its fixed
 * class code makes a reply read back as this type. Each nested entity is read as the DTO its own
 * class code names, and it may be a reference carrying only identity fields.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of Organization.
    /// </summary>
    public class Organization_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6cc56b5b6768714b13d9d77f510b4877";
        [JsonPropertyName("abbreviation")]
        public string Abbreviation { get; set; }
        [JsonPropertyName("address")]
        public Address_DTO Address { get; set; }
        [JsonPropertyName("assetModels")]
        public IList<AssetModel_DTO> AssetModels { get; set; }
        /// <summary>
        /// Three separate contract lists, one for each role the organization plays in a contract:
        /// contracting agent, contractor or customer. They use the same Contract_DTO.
        /// </summary>
        [JsonPropertyName("contractingAgentContracts")]
        public IList<Contract_DTO> ContractingAgentContracts { get; set; }
        [JsonPropertyName("contractorContracts")]
        public IList<Contract_DTO> ContractorContracts { get; set; }
        [JsonPropertyName("customerContracts")]
        public IList<Contract_DTO> CustomerContracts { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("disabled")]
        public bool Disabled { get; set; }
        [JsonPropertyName("employees")]
        public IList<OrganizationUser_DTO> Employees { get; set; }
        /// <summary>
        /// Nullable, so a reply without it leaves null rather than the enum's zero member. With the
        /// default settings a null is not written.
        /// </summary>
        [JsonPropertyName("externalStatus")]
        public OrganizationExternalStatus? ExternalStatus { get; set; }
        [JsonPropertyName("lastModified")]
        public DateTime? LastModified { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        /// <summary>
        /// Has no id of its own, so it travels inside the organization rather than as a reference.
        /// </summary>
        [JsonPropertyName("organizationStructure")]
        public OrganizationStructure_DTO OrganizationStructure { get; set; }
        [JsonPropertyName("pointsOfContact")]
        public IList<OrganizationPointOfContact_DTO> PointsOfContact { get; set; }
        [JsonPropertyName("roles")]
        public IList<OrganizationRole_DTO> Roles { get; set; }
        /// <summary>
        /// Nullable for the same reason as ExternalStatus.
        /// </summary>
        [JsonPropertyName("type")]
        public OrganizationType? Type { get; set; }
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
    }
}
