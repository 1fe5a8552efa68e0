/*
 * Holds a geolocation together with the nullable time it was reported, implementing IClassCode
 * directly with an overridable class code default.
 */
using System.Text.Json.Serialization;
using System.Text.Json;
using Microsoft.EntityFrameworkCore;

namespace LordaLin.Imms.Client;

public class CurrentGeolocation_DTO :  IClassCode
{
    [JsonPropertyName("geolocation")]
    public Geolocation_DTO Geolocation { get; set; }

    [JsonPropertyName("reported")]
    public DateTime? Reported { get; set; }

    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "5075cfa07925ae7e4fabbd8ef70a86e9";
}
