/*
 * Names a device as an assembly within a drawing, holding both the drawing and the device as full
 * objects.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DrawingAssembly (list/mobile form).
    /// </summary>
    public class DrawingAssembly_MDTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "939fcaa58c00c23ffab5672a4ba558f3";
        /// <summary>
        /// Drawing and Device are full nested objects, not ids, so this list form still carries
        /// their whole JSON.
        /// </summary>
        [JsonPropertyName("drawing")]
        public Drawing_DTO Drawing { get; set; }
        [JsonPropertyName("device")]
        public Device_DTO Device { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
    }
}
