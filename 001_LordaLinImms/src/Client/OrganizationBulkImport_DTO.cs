/*
 * Bulk import record for organizations that adds an optional role group to the bulk import fields
 * and sets its own class code default.
 */
using System;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class OrganizationBulkImport_DTO : BulkImport_DTO
    {
        /// <summary>
        /// Nullable, so a missing or null group in JSON stays null instead of becoming the enum's
        /// zero value.
        /// </summary>
        [JsonPropertyName("group")]
        public System.Nullable<OrganizationRoleGroupEnum> Group { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "3e70ad6049278628a9f46e102b55a88b";
        public OrganizationBulkImport_DTO() : base() { }
    }
}
