/*
 * Permission definition with a display name, description and grouping, the entity and persistence
 * entity it applies to as strings, and optional category, mode and scope enums. It lists the role
 * links that grant it and carries audit fields for creation and update.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class Permission_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// Category, Mode and Scope are nullable enums, so a value missing from JSON stays null
        /// rather than defaulting to the first member.
        /// </summary>
        [JsonPropertyName("category")]
        public System.Nullable<PermissionCategory> Category { get; set; }
        /// <summary>
        /// ContainerRequired and SingleMode are plain bools and read as false when absent in JSON.
        /// </summary>
        [JsonPropertyName("containerRequired")]
        public bool ContainerRequired { get; set; }
        [JsonPropertyName("created")]
        public System.Nullable<DateTime> Created { get; set; }
        [JsonPropertyName("createdBy")]
        public User_DTO CreatedBy { get; set; }
        [JsonPropertyName("description")]
        public string Description { get; set; }
        [JsonPropertyName("displayName")]
        public string DisplayName { get; set; }
        /// <summary>
        /// Entity and PersistenceEntity are free strings; this class does not check them against
        /// any type.
        /// </summary>
        [JsonPropertyName("entity")]
        public string Entity { get; set; }
        [JsonPropertyName("grouping")]
        public string Grouping { get; set; }
        [JsonPropertyName("mode")]
        public System.Nullable<PermissionMode> Mode { get; set; }
        /// <summary>
        /// Role-permission link records for this permission; null until set or deserialized.
        /// </summary>
        [JsonPropertyName("permissions")]
        public ICollection<RolePermission_DTO> Permissions { get; set; }
        [JsonPropertyName("persistenceEntity")]
        public string PersistenceEntity { get; set; }
        [JsonPropertyName("scope")]
        public System.Nullable<PermissionScope> Scope { get; set; }
        [JsonPropertyName("singleMode")]
        public bool SingleMode { get; set; }
        /// <summary>
        /// Sub-category is a free string, unlike Category, which is an enum.
        /// </summary>
        [JsonPropertyName("subCategory")]
        public string SubCategory { get; set; }
        [JsonPropertyName("updated")]
        public System.Nullable<DateTime> Updated { get; set; }
        [JsonPropertyName("updatedBy")]
        public User_DTO UpdatedBy { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "d1008b36f903a90aef9ee625f9e1c445";
        public Permission_DTO() : base() { }
    }
}
