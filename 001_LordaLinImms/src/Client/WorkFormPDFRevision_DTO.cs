/*
 * Carries a PDF work form revision as JSON: the PDF's file metadata, its name and the metadata's
 * id.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of WorkFormPDFRevision.
    /// </summary>
    public class WorkFormPDFRevision_DTO : WorkFormRevision_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "31cd6023fa3cb158572c7d6672e432ad";
        [JsonPropertyName("fileMetaData")]
        public FileMetaData_DTO FileMetaData { get; set; }
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }
        /// <summary>
        /// The id is sent alongside the nested metadata and is nullable, so either can be absent.
        /// </summary>
        [JsonPropertyName("fileMetaDataId")]
        public long? FileMetaDataId { get; set; }
    }
}
