using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceTaskForPowerDB (list/mobile form).
    /// </summary>
    public class DeviceTaskForPowerDB_MDTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "2c212005d0292afd92ceb7e68378a651";
    }
}
