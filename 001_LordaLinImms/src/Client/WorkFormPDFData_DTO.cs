/*
 * Carries PDF-backed work form data as JSON, adding a file and its name to WorkFormData_DTO.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of WorkFormPDFData.
    /// </summary>
    public class WorkFormPDFData_DTO : WorkFormData_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "a5ba50ab417fa808f683b55b48a46021";
        /// <summary>
        /// The PDF's metadata; null when the payload omits the file.
        /// </summary>
        [JsonPropertyName("file")]
        public FileMetaData_DTO File { get; set; }
        [JsonPropertyName("fileName")]
        public string FileName { get; set; }
    }
}
