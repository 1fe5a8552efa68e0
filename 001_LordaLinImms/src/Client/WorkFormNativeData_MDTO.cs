/*
 * Adds a second set of typed lists, built from the WorkFormValue*_DTO types, beside the
 * WorkFormData*_DTO lists it inherits. The two sets use different JSON keys, for example
 * "stringValues" against "dataStringValues", so both can appear in one payload.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormNativeData_MDTO : WorkFormNativeData_DTO
    {
        [JsonPropertyName("choiceValues")]
        public IList<WorkFormValueChoice_DTO> ChoiceValues { get; set; }
        [JsonPropertyName("datetimeValues")]
        public IList<WorkFormValueDatetime_DTO> DatetimeValues { get; set; }
        [JsonPropertyName("doubleValues")]
        public IList<WorkFormValueDouble_DTO> DoubleValues { get; set; }
        [JsonPropertyName("fileValues")]
        public IList<WorkFormValueFile_DTO> FileValues { get; set; }
        [JsonPropertyName("longValues")]
        public IList<WorkFormValueLong_DTO> LongValues { get; set; }
        [JsonPropertyName("stringValues")]
        public IList<WorkFormValueString_DTO> StringValues { get; set; }
    }
}
