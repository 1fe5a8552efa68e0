/*
 * A JobState_DTO that adds DeviceIds and DeviceTypeIds, each held as one string rather than a
 * list, so this class does no splitting or checking of the ids.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkProgressReportGeneratorJob_DTO : JobState_DTO
    {
        [JsonPropertyName("deviceIds")]
        public string DeviceIds { get; set; }
        [JsonPropertyName("deviceTypeIds")]
        public string DeviceTypeIds { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5b34252c57e40b2cfc819e6bb2308abc";
    }
}
