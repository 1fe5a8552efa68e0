using System.Text.Json.Serialization;

namespace LordaLin.Imms.Client;

/// <summary>
/// IMMS Generated Class representing a Geolocation
/// </summary>
public class Geolocation_DTO : IClassCode
{
    #region Data Properties
    /// <summary>
    /// Latitude property
    /// </summary>
    [JsonPropertyName("latitude")]
    public float? Latitude { get; set; }
    /// <summary>
    /// Longitude property
    /// </summary>
    [JsonPropertyName("longitude")]
    public float? Longitude { get; set; }
    #endregion Data Properties

    /// <inheritdoc />
    [JsonPropertyName("classCode")]
    public virtual string ClassCode { get; set; } = "edab7a843b0582dc0bea36fe09338f92";
}
