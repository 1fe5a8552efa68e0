using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceForPowerDB (list/mobile form).
    /// </summary>
    public class DeviceForPowerDB_MDTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "3c862f6b07f8140a51ffa753e0c0b213";
    }
}
