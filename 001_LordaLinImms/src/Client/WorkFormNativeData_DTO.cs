/*
 * Holds form data in typed form: a free comment, an optional WorkFormResult, and one list of
 * values per data kind (choice, datetime, double, file, long and string). Each list has its own
 * element type, so a value can appear only in the list for its kind. The class overrides ClassCode
 * with its own default.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormNativeData_DTO : WorkFormData_DTO
    {
        [JsonPropertyName("comment")]
        public string Comment { get; set; }
        /// <summary>
        /// These are IList rather than ICollection, so entries can be read and replaced by index.
        /// </summary>
        [JsonPropertyName("dataChoiceValues")]
        public IList<WorkFormDataChoice_DTO> DataChoiceValues { get; set; }
        [JsonPropertyName("dataDatetimeValues")]
        public IList<WorkFormDataDatetime_DTO> DataDatetimeValues { get; set; }
        [JsonPropertyName("dataDoubleValues")]
        public IList<WorkFormDataDouble_DTO> DataDoubleValues { get; set; }
        [JsonPropertyName("dataFileValues")]
        public IList<WorkFormDataFile_DTO> DataFileValues { get; set; }
        [JsonPropertyName("dataLongValues")]
        public IList<WorkFormDataLong_DTO> DataLongValues { get; set; }
        [JsonPropertyName("dataStringValues")]
        public IList<WorkFormDataString_DTO> DataStringValues { get; set; }
        [JsonPropertyName("formResult")]
        public WorkFormResult? FormResult { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "05eedd31559d5abd8467706f6e49b0ae";
    }
}
