/*
 * A device name as it appears on a drawing: the drawing, an external id, the name, its type and
 * the element name.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DrawingDeviceName.
    /// </summary>
    public class DrawingDeviceName_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "6f42ec6e604828e7bd76a58f0346b204";
        [JsonPropertyName("drawing")]
        public Drawing_DTO Drawing { get; set; }
        /// <summary>
        /// ExternalId and Type are plain strings, not references to other transfer objects.
        /// </summary>
        [JsonPropertyName("externalId")]
        public string ExternalId { get; set; }
        [JsonPropertyName("name")]
        public string Name { get; set; }
        [JsonPropertyName("type")]
        public string Type { get; set; }
        [JsonPropertyName("elementName")]
        public string ElementName { get; set; }
    }
}
