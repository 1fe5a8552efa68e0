/*
 * Carries only the inherited id fields and the class code of a device file bulk import.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceFileBulkImport.
    /// </summary>
    public class DeviceFileBulkImport_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// Overrides the base default with this type's literal.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "cdf3c68afdf40310a9d51edc2eee06f6";
    }
}
