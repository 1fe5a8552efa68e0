/*
 * Links one drawing, by DrawingId, to a collection of Device_MDTO entries, and adds its own Id and
 * a ReferenceOnly flag.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

public class DrawingDeviceMap_MDTO : IModelId, IClassCode, IHasId
{
    [JsonPropertyName("devices")]
    public ICollection<Device_MDTO> Devices { get; set; }

    /// <summary>
    /// DrawingId and Id are non-nullable longs, so a missing key deserializes as 0, while Devices
    /// stays null.
    /// </summary>
    [JsonPropertyName("drawingId")]
    public long DrawingId { get; set; }

    [JsonPropertyName("id")]
    public long Id { get; set; }

    [JsonPropertyName("referenceOnly")]
    public bool ReferenceOnly { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "c2ccb1ccd2fe22836b9bc377c8fb9a6c";
}
