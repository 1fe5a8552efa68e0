using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of LocationAttribute (list/mobile form).
    /// </summary>
    public class LocationAttribute_MDTO : LocationAttribute_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "5f57480f91ab4fd49492510d1c11bf5a";
    }
}
