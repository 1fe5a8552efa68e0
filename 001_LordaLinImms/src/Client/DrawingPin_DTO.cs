/*
 * A pin placed on a drawing at float X and Y coordinates.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client
{
    /// <summary>
    /// Transfer object of DrawingPin.
    /// </summary>
    public class DrawingPin_DTO : EntityWithId_DTO
    {
        [JsonPropertyName("classCode")]
        public override string ClassCode { get; set; } = "07611d34f00920a1f32f58305ee0b608";
        [JsonPropertyName("drawing")]
        public Drawing_DTO Drawing { get; set; }
        [JsonPropertyName("x")]
        public float X { get; set; }
        [JsonPropertyName("y")]
        public float Y { get; set; }
        /// <summary>
        /// The drawing is held both as an object and as a nullable id, and nothing here keeps the
        /// two in step.
        /// </summary>
        [JsonPropertyName("drawingId")]
        public long? DrawingId { get; set; }
    }
}
