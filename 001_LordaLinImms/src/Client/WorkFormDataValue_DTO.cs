/*
 * Carries a work form data value as JSON: a uuid and a snapshot of the form data.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of WorkFormDataValue.
    /// </summary>
    public class WorkFormDataValue_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "fd5f79829a2bd76715b0be56f4f531cb";
        [JsonPropertyName("uuid")]
        public string Uuid { get; set; }
        /// <summary>
        /// Typed as the WorkFormData_DTO base, which WorkFormPDFData_DTO extends.
        /// </summary>
        [JsonPropertyName("snapshot")]
        public WorkFormData_DTO Snapshot { get; set; }
    }
}
