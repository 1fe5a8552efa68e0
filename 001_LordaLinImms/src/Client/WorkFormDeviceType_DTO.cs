/*
 * Pairs a DeviceType_DTO with a WorkForm_DTO. It implements IClassCode directly instead of
 * deriving from EntityWithId_DTO, so ClassCode is declared virtual rather than overridden.
 */
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    public class WorkFormDeviceType_DTO : IClassCode
    {
        [JsonPropertyName("deviceType")]
        public DeviceType_DTO DeviceType { get; set; }
        [JsonPropertyName("workForm")]
        public WorkForm_DTO WorkForm { get; set; }
        [JsonPropertyName("classCode")]
        public virtual string ClassCode { get; set; } = "0110136346b63599c413353fea179e18";
    }
}
