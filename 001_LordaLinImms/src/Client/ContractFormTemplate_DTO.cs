/*
 * Ties a contract to a template file, holding the file's name next to its metadata object; the
 * attributes fix each JSON key.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of ContractFormTemplate.
    /// </summary>
    public class ContractFormTemplate_DTO : EntityWithId_DTO
    {
        /// <summary>
        /// Overrides the inherited class code with this type's own literal.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "55d67a9fc25d945a8b301c1bb60ad483";
        [JsonPropertyName("contract")]
        public Contract_DTO Contract { get; set; }
        [JsonPropertyName("fileMetaData")]
        public FileMetaData_DTO FileMetaData { get; set; }
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }
    }
}
