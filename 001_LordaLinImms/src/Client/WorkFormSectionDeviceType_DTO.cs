/*
 * Links a DeviceType_DTO to a WorkFormSection_DTO. Sections hold these links in DeviceTypes, and
 * each entry points back through Section.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormSectionDeviceType_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("deviceType")]
        public DeviceType_DTO DeviceType { get; set; }
        [JsonPropertyName("section")]
        public WorkFormSection_DTO Section { get; set; }
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "509b9532e0567d77be0fedf5bf714f43";
    }
}
