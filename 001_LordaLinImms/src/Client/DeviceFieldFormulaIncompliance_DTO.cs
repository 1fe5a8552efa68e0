/*
 * A device incompliance for field formulas, adding the fields and tokens involved, each as a
 * single string rather than a list.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DeviceFieldFormulaIncompliance.
    /// </summary>
    public class DeviceFieldFormulaIncompliance_DTO : DeviceIncompliance_DTO
    {
        /// <summary>
        /// Replaces the default class code set by DeviceIncompliance_DTO.
        /// </summary>
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "bad7316a07e9cb46e103f3c8a6f23161";
        [JsonPropertyName("fields")]
        public string Fields { get; set; }
        [JsonPropertyName("tokens")]
        public string Tokens { get; set; }
    }
}
